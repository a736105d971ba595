/*
 * State of a continuous move that waits, with no timeout, for the reply to a position go on one
 * axis. On success that axis is marked moving and the machine enters CStatePCMoving. On an error
 * it still goes there if another axis is moving or stopping, and otherwise returns to Ready.
 */
#region Dependencies
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
#endregion

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// state of position continuous when accelerating
    /// </summary>
    internal class CStatePCAccelerating : CStatePCPositionContinuous
    {
        #region Class Attributes
        private static CStatePCAccelerating _Instance;

        public static CStatePCAccelerating Instance
        {
            get { return CStatePCAccelerating._Instance; }
        }
		#endregion

		#region Class Methods

		public static void Create()
        {
            _Instance = new CStatePCAccelerating();
        }

        public static void Delete()
        {
            _Instance = null;
        }
		#endregion

		#region State Methods
		#region do

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionPositionGo action = (CActionPositionGo)p_Context.GetAction(CActionPositionGo.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

            // Only the action-done wake-up is handled; any other interrupt reason leaves the state
            // unchanged and the action not released.
            if (p_Context.WaitOnActionDone(sync_obj) == EInterruptReason.ActionsDone) // action done
            {
                CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                command.AssembleResult(response);

                // Released before the branches, so every outcome below already has the action
                // freed.
                action.Done();

                if (!response.IsError) // success
                {
                    // Only the commanded axis changes state, so an axis already in motion keeps
                    // its own state.
                    sensor.UpdateAxisState(action.Axis, EAxisState.Moving);
                    p_Context.ChangeState(CStatePCMoving.Instance);
                    return;
                }
                
                sensor.Logger.Warn(string.Format("position go of axis {0} failed with error @E{1:0000}", action.Axis, response.ErrorCode));
                // After a failed go, the machine stays in CStatePCMoving while any axis is still
                // moving or stopping, so that axis's stopped event is still handled there.
                if (sensor.IsAxisInState(EAxisState.Stopping) || sensor.IsAxisInState(EAxisState.Moving))
                {
                    p_Context.ChangeState(CStatePCMoving.Instance);
                    return;
                }
                p_Context.ChangeState(CStateReady.Instance);
            }
        }
		#endregion
		#endregion
	}
}
