/*
 * State that waits for the reply to a direction change in a continuous move. On success it records
 * the new direction. When asked to accelerate, it then chains to setting the velocity taken from
 * the current accelerate command; otherwise it returns to CStatePCMoving. On an error it goes to
 * CStatePCMoving only if an axis is moving or stopping, and otherwise to Ready.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.HardwareInterface;
    
    
    
    internal class CStatePCSettingDirection : CStatePCPositionContinuous
    {
        private static CStatePCSettingDirection _Instance;

		public static CStatePCSettingDirection Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStatePCSettingDirection();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	// The first parameter must be a boxed bool. CStatePCMoving passes true to accelerate
        	// afterwards and false for a plain direction change.
        	bool accel = (bool) p_Parameters[0];
        	
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
        	
			CActionSetPositionDirection setDirAction = (CActionSetPositionDirection)impl.GetAction(CActionSetPositionDirection.ActionID);
			
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)setDirAction.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			// No timeout is given, and other wake-up reasons leave both the state and the action
			// untouched.
			if (p_Context.WaitOnActionDone(responseSyncObj) == EInterruptReason.ActionsDone)
			{
				CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
				command.AssembleResult(response);

				if (!response.IsError)
				{
					// update the managment data
					impl.UpdateAxisDirection(setDirAction.Axis, setDirAction.Direction);
					
					// done with action
					setDirAction.Done();
					
					if (accel)
					{
						// Setting of velocities data
						CActionSetPositionVelocity setVelAction = (CActionSetPositionVelocity)impl.GetAction(CActionSetPositionVelocity.ActionID);
						// Both values come from the current command, which must be a
						// CCommandPositionAccelerate here, or the cast throws
						// InvalidCastException.
						setVelAction.Axis = ((CCommandPositionAccelerate) impl.GetCurrentCommandContext()).Axis;
						setVelAction.Velocity = ((CCommandPositionAccelerate) impl.GetCurrentCommandContext()).Velocity;						
						p_Context.ChangeState(CStatePCSettingVelocity.Instance, setVelAction, new object[] { accel });
					}
					else
					{
						p_Context.ChangeState(CStatePCMoving.Instance);
					}
				}
				else
				{
					// error during directio setting
					impl.Logger.Warn(string.Format("position direction of axis {0} to {1} failed with error @E{2:0000}", setDirAction.Axis.ToString(), setDirAction.Direction.ToString(), response.ErrorCode));
					// The recorded direction stays unchanged when the sensor rejects the change.
					setDirAction.Done();

					// has one axis been set moving
					if (impl.IsAxisInState(EAxisState.Moving) || impl.IsAxisInState(EAxisState.Stopping))
					{
						p_Context.ChangeState(CStatePCMoving.Instance);
					}
					else
					{
						p_Context.ChangeState(CStateReady.Instance);
					}
				}
			}
        }
    }
}
