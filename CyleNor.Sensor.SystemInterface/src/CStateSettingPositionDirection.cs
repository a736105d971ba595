/*
 * Finishes a command that sets the positioning direction of one axis or both. Do waits without a
 * timeout. On acceptance it copies the requested direction into the sensor interface's axis data;
 * on rejection it logs. In both cases it then adds the reply to the current command's result,
 * releases the action and returns to ready.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.HardwareInterface;
    
    
    
    internal class CStateSettingPositionDirection : CStateProcessing
    {
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStateSettingPositionDirection _Instance;

		public static CStateSettingPositionDirection Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStateSettingPositionDirection();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
			CActionSetPositionDirection action = (CActionSetPositionDirection)impl.GetAction(CActionSetPositionDirection.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			// Other wake-up reasons return with the action held and no state change.
			if (p_Context.WaitOnActionDone(responseSyncObj) == EInterruptReason.ActionsDone)
			{
				CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
				if (!response.IsError)
				{
					CSensorInterface sensor = (CSensorInterface) impl.GetInterface();
					// Both is written as two separate entries, horizontal and vertical, each
					// receiving the same direction; a single axis updates only its own entry.
					if (action.Axis == EPositionAxis.Both) // first set both axes' data
					{
						sensor.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Direction = action.Direction;
						sensor.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Direction = action.Direction;
					}
					else
					{
						sensor.AccessibleSensorData.AccessibleAxisData(action.Axis).Direction = action.Direction;
					}
				}
				else
				{
	       	    	// Axis and direction are logged by their enum names; the code is padded to
	       	    	// four digits, for example 5 as @E0005.
	       	    	impl.Logger.Warn(string.Format("position direction {0} to {1} failed with error @E{2:0000}", action.Axis.ToString(), action.Direction.ToString(), response.ErrorCode));
	       	    }
				// Runs on both branches, so the command result also carries an error reply.
				command.AssembleResult(response);
				action.Done();
				p_Context.ChangeState(CStateReady.Instance);
			}
        }
	}
}
