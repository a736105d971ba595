namespace CyleNor.Targeting.ScanEngine
{
	using CyleNor.Core.AsyncSubsystem;

	/// <summary>Abstract state machine engine for redefinition.</summary>
	internal class CScanEngineStateMachineEngine : StateMachineEngine
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CScanEngineStateMachineEngine"/> class.
		/// </summary>
		/// <param name="p_Context">The context of the scan engine state machine engine.</param>
		public CScanEngineStateMachineEngine(StateMachineContext p_Context)
			: base(p_Context)
		{ }

		#endregion //Constructor

		#region Methods

		/// <summary>
		/// Builds the state machine.
		/// </summary>
		/// <returns></returns>
		protected override State BuildStateMachine()
		{
			CStateCreated.Create();
			CStateTerminated.Create();
			CStateReady.Create();

			CStateStartingRoomScan.Create();
			CStateStoppingRoomScan.Create();
			CStatePreparingMeasurement.Create();
			CStateAcceptingMeasurement.Create();
			CStateCalculatingTarget.Create();
			CStateMovingSensor.Create();
			CStateMeasuring.Create();
			CStateCheckingMeasurement.Create();

			CStateCheckingConditions.Create();
			CStateRecordingError.Create();

			return CStateCreated.Instance;
		}

		/// <summary>
		/// Create all action instances 
		/// </summary>
		/// <returns></returns>
		protected override Action[] CreateActions()
		{
			Action[] myActions = 
			{
				new CActionPositionSensor(_Context),
#pragma warning disable
				new CActionMeasurePolar(_Context),
#pragma warning restore

#pragma warning disable
                new CActionImageSnap(_Context)
#pragma warning restore

			};

			return myActions;
		}

		/// <summary>
		/// Deletes the state machine.
		/// </summary>
		public override void DeleteStateMachine()
		{
			CStateCreated.Delete();
			CStateTerminated.Delete();
			CStateReady.Delete();

			CStateStartingRoomScan.Delete();
			CStateStoppingRoomScan.Delete();
			CStatePreparingMeasurement.Delete();
			CStateAcceptingMeasurement.Delete();
			CStateCalculatingTarget.Delete();
			CStateMovingSensor.Delete();
			CStateMeasuring.Delete();
			CStateCheckingMeasurement.Delete();

			CStateCheckingConditions.Delete();
			CStateRecordingError.Delete();

			_StepSyncObj.SignalCompletion();
			_StepSyncObj.Synchronize();
		}
		#endregion //Methods
	}

}
