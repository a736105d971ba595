using CyleNor.Core.AsyncSubsystem;
using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// An abstract state for CStateSearchingEdge.
	/// </summary>
	abstract internal class CStateSETargeting : CStateSearchingEdge
	{
		/// <exclude/>
		/// <summary>
		/// Constructor
		/// </summary>
		protected CStateSETargeting()
			: base()
		{
		}
	}
}
