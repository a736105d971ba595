/*
 * Drives the sensor to the target's Hz and V values and returns PositionAbsolute's sync object to
 * the action framework.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Action to position sensor.
	/// </summary>
	internal class CActionPositionSensor : Action
	{
		#region [Fields]
		public const uint ActionID = 0;
		#endregion
		
		#region [Construction]
		public CActionPositionSensor(StateMachineContext p_Context)
			:base(CActionPositionSensor.ActionID,p_Context)
		{}
		#endregion
		
		#region [Overrides]
		protected override SyncObject ExecuteAction()
		{
			// The cast throws InvalidCastException unless the action was built with a
			// CPointFinderImplementation context.
			CPointFinderImplementation cPointFinder = (CPointFinderImplementation)_Context;
			
			return cPointFinder.Sensor.PositionAbsolute(cPointFinder.Target.Hz,cPointFinder.Target.V);
		}
		#endregion
	}
}
