using CyleNor.Sensor.CommandInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// Passed to the event delegate <see cref="CyleNor.Targeting.PointFinder.FindCompletingHandler"/>
    /// </summary>
    public delegate void FindCompletingHandler(CPointFinderInterface p_Sender);
}
