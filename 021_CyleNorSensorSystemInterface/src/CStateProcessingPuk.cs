#region Dependencies
using System;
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
    /// state when processing "puk"
    /// </summary>
    internal class CStateProcessingPuk : CStateProcessing
    {
        #region Class Attributes
        private static CStateProcessingPuk _Instance;

        public static CStateProcessingPuk Instance
        {
            get { return CStateProcessingPuk._Instance; }
        }
		#endregion

		#region Class Methods

		public static void Create()
        {
            _Instance = new CStateProcessingPuk();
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
            CActionPuk action = (CActionPuk)p_Context.GetAction(ActionConstant.ACTION_PUK);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                EInterruptReason interrupt_reason = p_Context.WaitOnActionDone(sync_obj, ICommandInterface.ACTION_DONE_MASK, sensor.TcpTimeout);
                if (interrupt_reason == EInterruptReason.NONE) // action done
                {
                    CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                    if (response.IsError)
                    {
                        sensor.Logger.Warn(string.Format("\"puk {0} {1}\" failed with error @E{2:0000}", (char)action.PukAction, action.Puk, response.ErrorCode));
                    }
                    command.AssembleResult(response);
                    action.Done();

                    // check status
                    CActionPin pin_action = (CActionPin)p_Context.GetAction(ActionConstant.ACTION_PIN);
                    pin_action.Pin = -1;
                    pin_action.PinAction = EPinAction.NONE;
                    p_Context.ChangeState(CStateProcessingPinStatus.Instance, pin_action);
                }
                else if (interrupt_reason == EInterruptReason.ACTION_EXCLUSIVE) // action usurped
                {
                    sensor.Logger.Error(string.Format("\"puk {0} {1}\" timed out after {2}ms", (char)action.PukAction, action.Puk, sensor.TcpTimeout));
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ExceptionReference.CODE_TIMEOUT);
                }
            }
            catch (CExceptionCommandInterface p)
            {
                sensor.Logger.Error("\"puk\" failed due to bad reply", p);
                action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", 10446, p);
            }
            catch (Exception p)
            {
                sensor.Logger.Error("\"puk\" failed", p);
                action.Done();
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", 10446, p);
            }
        }
		#endregion
		#endregion
	}
}
