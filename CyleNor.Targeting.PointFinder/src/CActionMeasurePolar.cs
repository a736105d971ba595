/*
 * Wraps one polar measurement on the sensor as the point-finder action with ID 1; a state waits on
 * the returned sync object and reads the measured point from its result.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Action to measure polar.
	/// </summary>
	internal class CActionMeasurePolar : Action
	{
		#region [Fields]
		public const uint ActionID = 1;
		#endregion
		
		#region [Construction]
		public CActionMeasurePolar(StateMachineContext p_Context)
			:base(CActionMeasurePolar.ActionID,p_Context)
		{}
		#endregion
		
		#region [Overrides]
		protected override SyncObject ExecuteAction()
		{
			CPointFinderImplementation cPointFinder = (CPointFinderImplementation)_Context;
			
			return cPointFinder.Sensor.MeasurePolar();
		}
		#endregion
	}
}
