/*
 * First step of powering off: it finishes the command that resets the image mode, then passes
 * control to the power-off state together with that state's action. Do waits without a timeout and
 * translates the reply. Only if the sensor accepted it does Do record the live image as disabled.
 * A rejected reply is logged and the sequence continues anyway. No command result is assembled
 * here.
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
    /// state during pre power off processing, that is reset image mode
    /// </summary>
    internal class CStatePrePoweringOff : CStateProcessing
    {
        #region Class Attributes
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStatePrePoweringOff _Instance;

        public static CStatePrePoweringOff Instance
        {
            get { return CStatePrePoweringOff._Instance; }
        }
		#endregion
		#region Class Methods

		public static void Create()
        {
            _Instance = new CStatePrePoweringOff();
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

            // resetting image mode
            CActionSetImageMode action = (CActionSetImageMode)p_Context.GetAction(CActionSetImageMode.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            // Any other wake-up reason leaves the action held and skips powering off.
            if (p_Context.WaitOnActionDone(sync_obj) == EInterruptReason.ActionsDone) // action done
            {
                CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                if (!response.IsError)
                {
                    sensor.UpdateImageMode(EImageMode.LiveImageDisabled);  // restore init state for second sensor
                }
                else
                {
                    sensor.Logger.Warn(string.Format("set image mode to {0} failed with error @E{1:0000}", action.ImageMode, response.ErrorCode));                    
                }
                // Released on both branches, before the state change hands control to power-off.
                action.Done();

                // powering off
                p_Context.ChangeState(CStatePoweringOff.Instance, p_Context.GetAction(CActionPowerOff.ActionID));
            }
        }
		#endregion
		#endregion
	}
}
