/*
 * State for an absolute move in progress. Do arms a supervision timer. Each motor-stopped event
 * marks its axis stopped and then either stays here while another axis is still moving or
 * stopping, or, once all axes are idle, records a PositionStop result and moves on to measuring
 * the angles.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.GeoMath;
    using CyleNor.Core.Tools;
    using CyleNor.Sensor.EventInterface;
    using CyleNor.Sensor.HardwareInterface;
    using CyleNor.Sensor.CommandInterface;
    
    
    
    internal class CStateMoving : CStatePositioning
    {
        private static CStateMoving _Instance;

		public static CStateMoving Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStateMoving();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
			CSensorImplementation impl = (CSensorImplementation)p_Context;
			// The longer moving limit applies while any axis is moving; if none is, the shorter
			// stopping limit applies.
			if (impl.IsAxisInState(EAxisState.Moving))
			{
				impl.StartTimer(Definitions.MAX_TIME_MOVING);	// drives have the next command to process which results in return message
			}
			else
			{
				impl.StartTimer(Definitions.MAX_TIME_STOPPING);	// wait for the return message from stop command
			}
		}
		
        public override bool MotorStopped(StateMachineContext p_Context, CSensorEventMotorStopped p_Event)
        {
        	CSensorImplementation impl = (CSensorImplementation)p_Context;
        	CSensorStateMachineEngine engine = (CSensorStateMachineEngine)p_Context.GetStateMachineEngine();
        	CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
        	
			impl.StopTimer();
			impl.Logger.Debug(string.Format("CStateMoving::MotorStopped: axis={0} errorcode={1}", p_Event.Axis.ToString(), p_Event.ErrorCode));
			bool ret;
			
			// test whether stop command was given
    		bool stopCmd = engine.StopBSyncObj != null;

			// test whether this axis was stopped
    		bool axisStopped = impl.IsAxisInState(p_Event.Axis, EAxisState.Stopping);
    		// The axis's previous state must be read before this update; afterwards it would
    		// always read Stopped.
    		impl.UpdateAxisState(p_Event.Axis, EAxisState.Stopped);

			// and does another axis still run
			if (impl.IsAxisInState(EAxisState.Moving) || impl.IsAxisInState(EAxisState.Stopping))
			{
				// True only when this axis had been asked to stop and no StopB sync object is
				// pending. For example, Hz stopping on request while V still moves gives true and
				// a PositionStop result. An axis that stopped while still marked Moving instead
				// saves its code as the last error.
				ret = axisStopped && !stopCmd;
				if (ret)
				{
					command.AssembleResult(new CResponse(ECommand.PositionStop, p_Event.ErrorCode));
				}
				else
				{
					impl.SaveLastError(p_Event.ErrorCode);
				}
				// Re-entering this state runs Do again, which restarts the timer for the axes
				// still running.
				p_Context.ChangeState(this);
			}
			else // no other axis is running
			{
				ret = true;
				impl.SaveLastError(p_Event.ErrorCode);			
				// The result carries GetLastError rather than the event code, and it is read after
				// the event's code has been saved.
				command.AssembleResult(new CResponse(ECommand.PositionStop, impl.GetLastError())); //from sensor
				p_Context.ChangeState(CStateMeasuringAngle.Instance, impl.GetAction(CActionMeasureAngle.ActionID));
			}    		
			return ret;
       	}


		// get state seen from outside
		public override ESensorState GetExternalState()
		{
			return ESensorState.Moving;
		}      	

    }
    
}
