/*
 * A startup step that reads the operating hours through the shared get-value action. If the reply
 * arrives within TcpTimeout and is not an error, a result for ID HTime is stored as
 * OperatingHours; other IDs are ignored, and error replies are only logged. The action is then
 * ended, retargeted to SysErr and passed to CStateInitGettingSystemErrors, so the sequence
 * continues whatever the reply contained. Timeouts and exceptions end the action and escalate as a
 * cleanup-stop or a cleanup-initialize.
 */
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateInitGettingOperationHours' is transient! Don't reference it outside of a State Handler!
	internal class CStateInitGettingOperationHours : CStateInitializing
	{
		/// <summary>
		/// Set by Create and cleared by Delete; Instance is null outside that span.
		/// </summary>
		static CStateInitGettingOperationHours _Instance = null;
		
		public static CStateInitGettingOperationHours Instance
		{
			get { return _Instance; }
		}
		
		public static void Create()
		{
			_Instance = new CStateInitGettingOperationHours();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}
		
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CActionGetValue action = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
			SyncObject<CMessage> syncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			
			try
			{
				EInterruptReason interrupt = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, implementation.TcpTimeout);
				if (interrupt == EInterruptReason.ActionsDone)
				{
					CResponse response = implementation.CommandInterpreter.Translate(syncObj);
					if (!response.IsError)
					{
						CSensorInterface sensor = (CSensorInterface)implementation.GetInterface();
						switch (action.ID)
						{
							case EDataIdentifier.HTime:
								// A result that is not a boxed double throws InvalidCastException
								// here, which the catch (Exception) handler below escalates as a
								// cleanup-initialize.
								sensor.AccessibleSensorData.OperatingHours = (double)response.Result;
								break;
							default:
								break;
						}
					}
					else
					{
						implementation.Logger.Warn(string.Format("get value {0} failed with error @E{1:0000}", action.ID.ToString(), response.ErrorCode));
					}
					//Let the action die
					action.Done();
					
					// The ID is switched after Done, so the same action object carries the
					// system-error read into the next state.
					action.ID = EDataIdentifier.SysErr;
					p_Context.ChangeState(CStateInitGettingSystemErrors.Instance, action);
				}
				else if (interrupt == EInterruptReason.Timeout)
				{
					// The ID still reads HTime here, since it is changed only on the success path.
					implementation.Logger.Error(string.Format("get value {0} timed out after {1}ms", action.ID.ToString(), implementation.TcpTimeout));
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface e)
			{
				action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, e /*p_ExceptionContext*/);
			}
			catch (Exception e)
			{
				implementation.Logger.Error(string.Format("get value {0} failed", action.ID.ToString()), e);
				action.Done();
				implementation.CommandInterpreter.Abort();

                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, e /*p_ExceptionContext*/);
			}
		}
	}
}
