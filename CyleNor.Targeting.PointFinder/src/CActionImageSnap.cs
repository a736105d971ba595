/*
 * Wraps a sensor image snap as the point-finder action with ID 2, so a state can start it and wait
 * on the sync object the sensor returns.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Action to snap image.
	/// </summary>
	internal class CActionImageSnap : Action
	{
		#region [Fields]
		public const uint ActionID = 2;
		#endregion
		
		#region [Construction]
		public CActionImageSnap(StateMachineContext p_Context)
			:base(CActionImageSnap.ActionID,p_Context)
		{}
		#endregion
		
		#region [Overrides]
		protected override SyncObject ExecuteAction()
		{
			CPointFinderImplementation cPointFinder = (CPointFinderImplementation)_Context;
			
			// Resolution is fixed to Normal, so callers cannot choose another.
			return cPointFinder.Sensor.ImageSnap(CyleNor.Sensor.HardwareInterface.EImageResolution.Normal);
		}
		#endregion
	}
}
