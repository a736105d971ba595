/*
 * Wraps a sensor level-mode change as the point-finder action with ID 3; the mode to apply travels
 * in a property that is set before the action runs.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Action to set level mode.
	/// </summary>
	internal class CActionSetLevelMode : Action
	{
		#region [Fields]
		public const uint ActionID = 3;
		private ELevelMode						_LevelMode;
		#endregion
		
		#region [Construction]
		public CActionSetLevelMode(StateMachineContext p_Context)
			:base(CActionSetLevelMode.ActionID,p_Context)
		{}
		#endregion
		
		#region [Properties]
		/// <summary>
		/// Level mode
		/// </summary>
		public ELevelMode LevelMode
		{
			get
			{ return _LevelMode; }
			set
			{ _LevelMode = value; }
		}
		#endregion
		
		#region [Overrides]
		protected override SyncObject ExecuteAction()
		{
			CPointFinderImplementation cPointFinder = (CPointFinderImplementation)_Context;
			
			// Reads _LevelMode when the action runs, so the property must be set first; if it is
			// never set, the enum's default value is sent.
			return cPointFinder.Sensor.SetLevelMode(_LevelMode);
		}
		#endregion
	}
}
