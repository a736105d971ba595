/*
 * State that waits for the sensor's reply to a raw distance measurement, stores the translated
 * response in the current command and returns to Ready. Timeouts and failures release the action
 * and escalate as cleanup exceptions.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.EventInterface;
    using CyleNor.Sensor.HardwareInterface;
    
    
    
    internal class CStateMeasuringRawDistance : CStateMeasuring
    {
        /// <summary>
        /// Null until Create is called and again after Delete, so Instance is only usable between
        /// those two calls.
        /// </summary>
        private static CStateMeasuringRawDistance _Instance;

		public static CStateMeasuringRawDistance Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStateMeasuringRawDistance();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
			CSensorImplementation impl = (CSensorImplementation)p_Context;
			CActionMeasureRawDistance action = (CActionMeasureRawDistance)p_Context.GetAction(CActionMeasureRawDistance.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			try
			{
				// Wakes on the response, on a default interrupt, or after TcpTimeout milliseconds.
				// Any reason other than ActionsDone or Timeout leaves the method without a state
				// change and without releasing the action.
				EInterruptReason reason = p_Context.WaitOnActionDone(responseSyncObj, InterruptReasonMask.WakeMaskDefault, impl.TcpTimeout);
				if (reason == EInterruptReason.ActionsDone)
				{
					CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
					command.AssembleResult(response);
					if (response.IsError)
					{
						impl.Logger.Warn(string.Format("measure raw distance failed with error @E{0:0000}", response.ErrorCode));
					}
					// The action is released and the machine returns to Ready even when the
					// response carries an error. That error reaches the caller only through the
					// assembled result and the warning.
					action.Done();
					p_Context.ChangeState(CStateReady.Instance);
				}
				else if (reason == EInterruptReason.Timeout)
				{
					impl.Logger.Error(string.Format("measure raw distance timed out after {0}ms", impl.TcpTimeout));
					// Thrown inside the try, so one of the catch clauses below wraps it.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);	
				}
			}
			catch (CExceptionCommandInterface exc)
			{
				// A command interface error only releases the action before escalating as
				// cleanup-stop. Unlike the general case below, it neither logs nor aborts the
				// interpreter.
				action.Done();
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeMeasureRawDistance, exc);					
			}
			catch (Exception exc)
			{
				// Any other error is logged, releases the action and aborts the interpreter before
				// escalating as cleanup-initialize.
				impl.Logger.Error("measure raw distance failed", exc);
				action.Done();
				impl.CommandInterpreter.Abort();
				throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeMeasureRawDistance, exc);					
			}
        }
    }
}
