/*
 * Declares two plain enums: the sequence of hidden-point controller states and the hidden-point
 * modes.
 */
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Viewfinder
{
	#region ---  local enumeration  ---

	public enum EHiddenPointControllerState
	{
		/// <summary>
		/// Being zero, eNotStarted is the default of any uninitialized state field; the later
		/// members count up in declared order.
		/// </summary>
		eNotStarted = 0,
		eMeasureFirstPoint,
		eMeasureSecondPoint,
		eCompleted
	};
	#endregion ---  local enumeration  ---

	#region ---  public enumeration  ---

	public enum EHiddenPointMode
	{
		Ruler,
		CustomRuler,
		Vertical
	};
	#endregion ---  public enumeration  ---

}
