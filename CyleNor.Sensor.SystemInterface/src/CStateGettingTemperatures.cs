using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateGettingTemperatures' is transient! Don't reference it outside of a State Handler!
	internal class CStateGettingTemperatures : CStateProcessing
	{
		static CStateGettingTemperatures _Instance = null;

		public static CStateGettingTemperatures Instance
		{
			get { return _Instance; }
		}
		
		public static void Create()
		{
			_Instance = new CStateGettingTemperatures();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CyleNor.Core.AsyncSubsystem.Action action = p_Context.GetAction(CActionGetTemperature.ActionID);
			SyncObject<CMessage> syncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			//this is the CommandContext for the Request that led us into the current state (GetTemperatures)
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason interrupt = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, implementation.TcpTimeout);
				if (interrupt == EInterruptReason.ActionsDone)
				{
					CResponse response = implementation.CommandInterpreter.Translate(syncObj);
					command.AssembleResult(response);
					if (response.IsError)
					{
						implementation.Logger.Warn(string.Format("get temperature failed with error @E{0:0000}", response.ErrorCode));
					}
					//And let the action die
					action.Done();
					
					//Any commands issued on the service request before this point will not get an extra callback
					p_Context.ChangeState(CStateReady.Instance);
				}
				else if (interrupt == EInterruptReason.Timeout)
				{
					implementation.Logger.Error(string.Format("get temperature timed out after {0}ms", implementation.TcpTimeout));
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface e)
			{
				action.Done();

                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetTemperature, e /*p_ExceptionContext*/);
			}
			catch (Exception e)
			{
				implementation.Logger.Error("get temperature failed", e);
				action.Done();
				implementation.CommandInterpreter.Abort();

                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetTemperature, e /*p_ExceptionContext*/);
			}
		}
	}
}
