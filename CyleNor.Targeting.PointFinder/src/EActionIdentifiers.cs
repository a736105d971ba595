/*
 * Numbers the point-finder actions from zero; states cast a member to uint to fetch that action
 * from the context.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.PointFinder
{
    enum EActionIdentifiers
    {
        PositionSensor = 0,
        MeasurePolar,
        ImageSnap,
        LevelMode
    }
}
