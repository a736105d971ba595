/*
 * Finishes a command that sets the positioning velocity of one axis or both. Do waits without a
 * timeout. On acceptance it stores the requested velocity in the sensor interface's axis data; on
 * rejection it logs. In both cases it then adds the reply to the current command's result,
 * releases the action and returns to ready.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.HardwareInterface;
    
    
    
    internal class CStateSettingPositionVelocity : CStateProcessing
    {
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStateSettingPositionVelocity _Instance;

		public static CStateSettingPositionVelocity Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStateSettingPositionVelocity();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
			CActionSetPositionVelocity action = (CActionSetPositionVelocity)impl.GetAction(CActionSetPositionVelocity.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			// Other wake-up reasons return with the action held and no state change.
			if (p_Context.WaitOnActionDone(responseSyncObj) == EInterruptReason.ActionsDone)
			{
				CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
				if (!response.IsError)
				{
					CSensorInterface sensor = (CSensorInterface) impl.GetInterface();
					// Axis Both with velocity 20 stores 20 in the horizontal and the vertical
					// entries; a single axis updates only its own entry.
					if (action.Axis == EPositionAxis.Both) // first set both axes' data
					{
						sensor.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Velocity = action.Velocity;
						sensor.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Velocity = action.Velocity;
					}
					else
					{
	       	    		sensor.AccessibleSensorData.AccessibleAxisData(action.Axis).Velocity = action.Velocity;
	       	    	}
	       	    }
	       	    else
	       	    {
					// The code is padded to four digits, for example 5 as @E0005.
					impl.Logger.Warn(string.Format("position velocity {0} to {1} failed with error @E{2:0000}", action.Axis.ToString(), action.Velocity.ToString(), response.ErrorCode));
	       	    }
	       	    // Runs on both branches, so the command result also carries an error reply.
	       	    command.AssembleResult(response);
	       	    action.Done();
	       	    p_Context.ChangeState(CStateReady.Instance);
	       	}
       	}
    }
    
}
