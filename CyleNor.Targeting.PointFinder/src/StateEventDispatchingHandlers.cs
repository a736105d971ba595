/*
 * Implements the states that wind a point find down and the states it rests in afterwards, each a
 * singleton that Create builds and Delete clears. A stop from Paused picks its path from the
 * history state. A move or measurement in progress goes to a stopped state that waits for that
 * action; any other history state skips that wait. Both paths then resume the compensator when the
 * sensor's level mode is not Disabled, and only after that reach Stopping. Stopping notifies
 * listeners and moves to Ready, which starts each kind of find or shuts down into Terminated.
 */
using System.Diagnostics;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Targeting.PointFinder
{
	#region Implementation of State 'Paused'

	/// <summary>
	/// Entering Paused does nothing; the shown overrides leave it through Resume, which restores
	/// the history state, or through StopFind.
	/// </summary>
	class CStatePaused : CStatePointFinder
	{
		#region Singleton methods

		/// <summary>
		/// Shared static slot: Instance is null until Create runs and again after Delete, so a
		/// ChangeState to Instance at those times passes null.
		/// </summary>
		private static CStatePaused _Instance;
		public static CStatePaused Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStatePaused();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
		}

		public override void Resume(StateMachineContext p_Context)
		{
			p_Context.RestoreHistory();
		}

		public override void StopFind(StateMachineContext p_Context)
		{
            CPointFinderImplementation pfImpl;
            State state;

            pfImpl = (CPointFinderImplementation)p_Context;

            state = p_Context.GetStateMachineEngine().HistoryState;

            // The history state must be set, since the checks below choose the stop path from it.
            // For example, a pause taken during CStateFPPMoving leads to CStateMovingStopped,
            // which first waits for the PositionSensor action.
            Trace.Assert(state != null);

            if (state is CStateFPPMoving)
            {
                p_Context.ChangeState(CStateMovingStopped.Instance);
            }
            else if (state is CStateFPPMeasuring)
            {
                p_Context.ChangeState(CStateMeasuringStopped.Instance);
            }
            else
            {
                // check current level-mode
                if (pfImpl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                {
                    // The LevelMode action is set to Resume before the switch;
                    // CStateResumingCompensator fetches it again by identifier and waits on it,
                    // rather than reading the parameter.
                    CActionSetLevelMode action = (CActionSetLevelMode)p_Context.GetAction(
                        (uint)EActionIdentifiers.LevelMode);

                    action.LevelMode = ELevelMode.Resume;
                    p_Context.ChangeState(CStateResumingCompensator.Instance, action);
                }
                else
                {
                    // With level mode Disabled the compensator step is skipped and the find ends
                    // directly.
                    p_Context.ChangeState(CStateStopping.Instance);
                }
            }
		}
	}

	#endregion Implementation of State 'Paused'
	#region Implementation of State 'Stopping'

	class CStateStopping : CStateProcessing
	{
		#region Singleton methods

		private static CStateStopping _Instance;
		public static CStateStopping Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStateStopping();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
            CPointFinderImplementation pfImpl;
            CPointFinderInterface pfIface;

            pfImpl = (CPointFinderImplementation)p_Context;
            pfIface = (CPointFinderInterface)pfImpl.GetInterface();

            pfImpl.Logger.Info("Finding point stopped");

            // Listeners are notified while the machine is still in Stopping; the change to Ready
            // happens only after NotifyFindFinished returns.
            pfIface.NotifyFindFinished();
			p_Context.ChangeState(CStateReady.Instance);
		}
	}

	#endregion Implementation of State 'Stopping'

	#region Implementation of State 'ResumingCompensator'

    /// <summary>
    /// Waits on the LevelMode action that the entering state set to Resume, then moves to Stopping
    /// whenever the wait ends with ActionsDone.
    /// </summary>
    class CStateResumingCompensator : CStateProcessing
    {
        #region Singleton methods

        private static CStateResumingCompensator _Instance;
        public static CStateResumingCompensator Instance { get { return _Instance; } }
        public static void Create()
        {
            _Instance = new CStateResumingCompensator();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation pfImpl;

            pfImpl = (CPointFinderImplementation)p_Context;

            Action action = p_Context.GetAction(
                (uint)EActionIdentifiers.LevelMode);

            // This sync object's Result is read below as the CResponse to the level-mode command.
            SyncObject syncObj = action.GetServerSyncObj();

            // waiting for the level-mode to be set...
            EInterruptReason reason = p_Context.WaitOnActionDone(syncObj);
            // For any other interrupt reason nothing happens here: the action is not marked done
            // and no state change is made.
            if (reason == EInterruptReason.ActionsDone)
            {
                CResponse rsp = (CResponse)syncObj.Result;
                // Result is read before Done is called, and Done runs whether or not the response
                // reports an error.
                action.Done();

                if (rsp.IsError)
                {
                    pfImpl.Logger.Error(string.Format(
                        "failed to resume compensator: error={0} subsystem={1}",
                        rsp.ErrorCode, rsp.ErrorSubsystem));
                }

                // ignore response of set-level mode
                p_Context.ChangeState(CStateStopping.Instance);
            }
        }
    }

	#endregion Implementation of State 'ResumingCompensator'

	#region Implementation of State 'MovingStopped'

	/// <summary>
	/// Entered from Paused when the stop came during a move. Waits for the PositionSensor action,
	/// then applies the same level-mode check as Paused before ending the find.
	/// </summary>
	class CStateMovingStopped : CStateProcessing
	{
		#region Singleton methods

		private static CStateMovingStopped _Instance;
		public static CStateMovingStopped Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStateMovingStopped();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
            CPointFinderImplementation pfImpl;

            pfImpl = (CPointFinderImplementation)p_Context;

            Action action = p_Context.GetAction(
                (uint)EActionIdentifiers.PositionSensor);

            SyncObject syncObj = action.GetServerSyncObj();

            // waiting for the positioning to be done...
            EInterruptReason reason = p_Context.WaitOnActionDone(syncObj);
            // If the wait ends for another reason, the action stays open and the state does not
            // change.
            if (reason == EInterruptReason.ActionsDone)
            {
                // Done is called before the level-mode check, so the positioning action is closed
                // on both paths.
                action.Done();

                // check current level-mode
                if (pfImpl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                {                    
                    CActionSetLevelMode clmAction = (CActionSetLevelMode)p_Context.GetAction(
                        (uint)EActionIdentifiers.LevelMode);

                    clmAction.LevelMode = ELevelMode.Resume;
                    p_Context.ChangeState(CStateResumingCompensator.Instance, clmAction);
                }
                else
                {
                    p_Context.ChangeState(CStateStopping.Instance);
                }
            }
		}

		/// <summary>
		/// A further stop request keeps this state as the target instead of choosing another path,
		/// since waiting for the action is already the stopping step.
		/// </summary>
		public override void StopFind(StateMachineContext p_Context)
		{
			p_Context.ChangeState(this);
		}
	}

	#endregion Implementation of State 'MovingStopped'

	#region Implementation of State 'MeasuringStopped'

	/// <summary>
	/// Same sequence as CStateMovingStopped, but for a stop that came during a measurement, so it
	/// waits on the MeasurePolar action.
	/// </summary>
	class CStateMeasuringStopped : CStateProcessing
	{
		#region Singleton methods

		private static CStateMeasuringStopped _Instance;
		public static CStateMeasuringStopped Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStateMeasuringStopped();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
            CPointFinderImplementation pfImpl;

            pfImpl = (CPointFinderImplementation)p_Context;

            Action action = p_Context.GetAction(
                (uint)EActionIdentifiers.MeasurePolar);

            SyncObject syncObj = action.GetServerSyncObj();

            // waiting for the measurement to be done...
            EInterruptReason reason = p_Context.WaitOnActionDone(syncObj);
            if (reason == EInterruptReason.ActionsDone)
            {
                action.Done();

                // check current level-mode
                if (pfImpl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                {
                    CActionSetLevelMode clmAction = (CActionSetLevelMode)p_Context.GetAction(
                        (uint)EActionIdentifiers.LevelMode);

                    clmAction.LevelMode = ELevelMode.Resume;
                    p_Context.ChangeState(CStateResumingCompensator.Instance, clmAction);
                }
                else
                {
                    p_Context.ChangeState(CStateStopping.Instance);
                }
            }
		}

		public override void StopFind(StateMachineContext p_Context)
		{
			// As in CStateMovingStopped, a repeated stop keeps this state as the target.
			p_Context.ChangeState(this);
		}
	}

	#endregion Implementation of State 'MeasuringStopped'
	#region Implementation of State 'Ready'

	/// <summary>
	/// Idle state between finds: each find request moves to its own starting state, and Shutdown
	/// moves to Terminated.
	/// </summary>
	class CStateReady : CStateProcessing
	{
		#region Singleton methods

		private static CStateReady _Instance;
		public static CStateReady Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStateReady();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		public override void Shutdown(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateTerminated.Instance);
		}

		public override void FindPlumbingPoint(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateFPPStarting.Instance);
		}

		public override void FindTargetPoint(StateMachineContext p_Context, CyleNor.Core.GeoMath.CSensorPoint p_SecondPoint, bool p_RetainActualHz)
		{
			// The point is packed at index 0 and the flag at index 1; the starting state receives
			// this array as its parameters and must read them by position.
			p_Context.ChangeState(CStateFTPStarting.Instance, new object[] { p_SecondPoint,
                p_RetainActualHz });
		}

        public override void FindTargetPointToLine(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateFPLStarting.Instance);
        }

        public override void FindProjectionPoint(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateFGPStarting.Instance);
        }

		/// <summary>
		/// A stop with no find running changes no state; it only records a cancellation result on
		/// the implementation.
		/// </summary>
		public override void StopFind(StateMachineContext p_Context)
		{
			((CPointFinderImplementation)p_Context).AssignCancellationResult();
		}
	}

	#endregion Implementation of State 'Ready'
	#region Implementation of State 'Terminated'

	/// <summary>
	/// Final state after Shutdown. It derives from CStateConfiguring rather than CStateProcessing
	/// and overrides none of the events shown here.
	/// </summary>
	class CStateTerminated : CStateConfiguring
	{
		#region Singleton methods

		private static CStateTerminated _Instance;
		public static CStateTerminated Instance { get { return _Instance; } }
		public static void Create()
		{
			_Instance = new CStateTerminated();
		}
		public static void Delete()
		{
			_Instance = null;
		}

		#endregion Singleton methods

		/// <summary>
		/// The private constructor leaves Create as the only way to make the instance.
		/// </summary>
		private CStateTerminated()
		{
		}
	}

	#endregion Implementation of State 'Terminated'
}
