/*
 * Finishes a power-off command, then moves on to disconnect the command channel. Do waits without
 * a timeout on the power-off action. Once it is done, Do translates the reply, logs an error reply
 * without stopping, releases the action and changes state with the disconnect action as the
 * parameter. The reply is not added to any command result here.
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
    /// state when power off
    /// </summary>
    internal class CStatePoweringOff : CStateProcessing
    {
        #region Class Attributes
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStatePoweringOff _Instance;

        public static CStatePoweringOff Instance
        {
            get { return CStatePoweringOff._Instance; }
        }
		#endregion
		#region Class Methods

		public static void Create()
        {
            _Instance = new CStatePoweringOff();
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
            CActionPowerOff action = (CActionPowerOff)p_Context.GetAction(CActionPowerOff.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            // If the wait ends for another reason, the action stays held and no state change
            // occurs.
            if (p_Context.WaitOnActionDone(sync_obj) == EInterruptReason.ActionsDone) // action done
            {
                CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                if (response.IsError)
                {
                    sensor.Logger.Warn(string.Format("power off failed with error @E{0:0000}", response.ErrorCode));
                }
                action.Done();
                // Reached after an error reply too, so the channel is disconnected even when the
                // sensor rejects power-off.
                p_Context.ChangeState(CStateDisconnectingCommandChannel.Instance, p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
            }
        }
		#endregion
		#endregion
	}
}
