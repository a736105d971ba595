/*
 * Implements the shared behaviour of the sensor's command-ready states. The abstract
 * CStateProcessing turns most accepted commands into a state change: it fetches an action from the
 * context by ActionID, stores the command's parameters on it, and hands it to a dedicated state
 * such as CStateGettingValue or CStateStopping. Requests that need no device work instead assemble
 * a CResponse on the current CCommandSensor and re-enter the same state. Error entry points either
 * tear down the monitoring and UDP services and head for disconnection, or fall back to
 * CStateInitialized. CStateCalibratingLevelSensor overrides system-message and calibration
 * handling during calibration.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// Derived states report ESensorState.Ready unless they override GetExternalState, and
    /// SaveHistory hands back the state itself.
    /// </summary>
    internal abstract class CStateProcessing : CStateSensor
    {
        /// <summary>
        /// A lost connection is handled like a failed initialize: log the state it happened in,
        /// then run the full teardown in _DoDisconnect.
        /// </summary>
        public override void DeviceConnectionLost (StateMachineContext p_Context)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            s_Implementation.Logger.Warn (string.Format ("handling DeviceConnectionLost in state {0} due to error", p_Context.GetStateMachineEngine ().GetCurrentState ()));
            _DoDisconnect (p_Context);
        }

        public override void CleanupInitialize (StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            s_Implementation.Logger.Warn (string.Format ("handling CleanupInitialize in state {0} due to error", p_Context.GetStateMachineEngine ().GetCurrentState ()), p_ExceptionContext);
            _DoDisconnect (p_Context);
        }

        /// <summary>
        /// Unlike the other two error paths, a failed stop keeps the connection and only returns to
        /// CStateInitialized.
        /// </summary>
        public override void CleanupStop (StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            s_Implementation.Logger.Warn (string.Format ("handling CleanupStop in state {0} due to error", p_Context.GetStateMachineEngine ().GetCurrentState ()), p_ExceptionContext);
            p_Context.ChangeState (CStateInitialized.Instance);
        }


        public override void GetBatteryState (StateMachineContext p_Context)
        {
            p_Context.ChangeState (CStateGettingBatteryState.Instance, p_Context.GetAction (CActionGetBatteryState.ActionID));
        }

        public override void GetValue (StateMachineContext p_Context, EDataIdentifier p_Id)
        {
            // The parameter is stored on the action before ChangeState so the entered state
            // receives it already filled in.
            CActionGetValue s_Action = (CActionGetValue) p_Context.GetAction (CActionGetValue.ActionID);
            s_Action.ID = p_Id;
            p_Context.ChangeState (CStateGettingValue.Instance, s_Action);
        }

        /// <summary>
        /// Always returns false; the axis to stop travels on the CActionPositionStop action into
        /// CStateStopping.
        /// </summary>
        public override bool PositionStop (StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;

            // stop, if running, the position timer
            s_Implementation.StopTimer ();

            CActionPositionStop s_Action = (CActionPositionStop) p_Context.GetAction (CActionPositionStop.ActionID);
            s_Action.Axis = p_Axis;
            p_Context.ChangeState (CStateStopping.Instance, s_Action);

            return false;
        }

        /// <summary>
        /// Reached when the position timer expires, meaning no EvPos event arrived within
        /// TimerInterval milliseconds. The timer is stopped before throwing, and the
        /// ExceptionCleanupStop carries ID.IdeEventMissing.
        /// </summary>
        public override void ProcessTimer (StateMachineContext p_Context)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            s_Implementation.Logger.Error (string.Format ("no EvPos event received in {0}ms", s_Implementation.TimerInterval));
            s_Implementation.StopTimer ();
            throw new ExceptionCleanupStop ("CyleNor.Sensor.SystemInterface", ID.IdeEventMissing);
        }

        public override void BatteryStateChanged (StateMachineContext p_Context, CSensorEventBatteryStateChanged p_Event)
        {
            // The event is passed as the single extra argument to CStateGettingBatteryState,
            // alongside the battery-state action.
            p_Context.ChangeState (CStateGettingBatteryState.Instance, p_Context.GetAction (CActionGetBatteryState.ActionID), new object[] { p_Event });
        }

        /// <summary>
        /// Stores the new plane state, answers the pending LevelMode command with the event's own
        /// error code, and stays in this state. It always returns true.
        /// </summary>
        public override bool InclinationLevelChanged (StateMachineContext p_Context, CSensorEventInclinationPlaneChanged p_Event)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CCommandSensor s_Command = (CCommandSensor) p_Context.GetCurrentCommandContext ();

            s_Implementation.UpdateInclinationPlaneState (p_Event);

            s_Command.AssembleResult (new CResponse (ECommand.LevelMode, p_Event.ErrorCode));
            p_Context.ChangeState (this);

            return true;
        }

        /// <summary>
        /// Sensor data is updated first, so the flag checks below see this message's effect.
        /// OffLevel is tested before LevelSensorInitializing: if both are set, the machine goes to
        /// CStateOffLevel. Any other message is logged and the state is kept. This handler always
        /// returns false.
        /// </summary>
        public override bool SystemMessage (StateMachineContext p_Context, CSensorEventSystemMessage p_Event)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CSensorInterface s_Interface = (CSensorInterface) s_Implementation.GetInterface ();

            // update sensordata
            s_Implementation.UpdateSystemMessage (p_Event);

            //
            // the level mode changed
            //
            if (s_Interface.SensorData.IsSet (ESystemWarning.OffLevel))
            {
                p_Context.ChangeState (CStateOffLevel.Instance);
            }
            //
            // the system detected an inclined plane
            //
            else if (s_Interface.SensorData.IsSet (ESystemWarning.LevelSensorInitializing))
            {
                p_Context.ChangeState (CStateGettingLevelStatus.Instance);
            }
            else
            {
                s_Implementation.Logger.Warn (string.Format ("system event (state={0} type={1} bit={2}) received in state {3}", p_Event.MessageSet.ToString (), p_Event.MessageType.ToString (), p_Event.BitNumber, s_Implementation.GetCurrentState ()));
                p_Context.ChangeState (this);
            }

            return false;
        }

        public override bool SetLevelMode (StateMachineContext p_Context, ELevelMode p_LevelMode)
        {
            return _SetLevelMode (p_Context, p_LevelMode);
        }

        public override void SetLaserMode (StateMachineContext p_Context, ELaserMode p_LaserMode)
        {
            _SetLaserMode (p_Context, p_LaserMode);
        }

        public override void SetImageMode (StateMachineContext p_Context, EImageMode p_ImageMode)
        {
            _SetImageMode (p_Context, p_ImageMode);
        }

        public override State SaveHistory (StateMachineContext p_Context)
        {
            return this;
        }


        public override ESensorState GetExternalState ()
        {
            return ESensorState.Ready;
        }

        /// <summary>
        /// Steps run in order: data monitoring, UDP client, image mode set to LiveImageDisabled,
        /// then channel monitoring. If one step throws, the later steps are skipped and the error
        /// is logged, not rethrown. The finally block still moves the machine to
        /// CStateDisconnectingCommandChannel, so every path out of this method ends in that state.
        /// </summary>
        private void _DoDisconnect (StateMachineContext p_Context)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;

            try
            {
                // stop data monitoring
                s_Implementation.StopDataMonitoring ();

                // stop the udp client
                s_Implementation.StopUdpClient ();

                // set image mode to 'off'
                s_Implementation.UpdateImageMode (EImageMode.LiveImageDisabled);

                // close the channel monitor
                s_Implementation.StopChannelMonitoring ();
            }
            catch (Exception s_Exception)
            {
                s_Implementation.Logger.Error ("error while shutting down subsystem services!", s_Exception);
            }
            finally
            {
                p_Context.ChangeState (CStateDisconnectingCommandChannel.Instance, p_Context.GetAction (CActionDisconnectCommandChannel.ActionID));
            }
        }

        protected void _SetLaserMode (StateMachineContext p_Context, ELaserMode p_LaserMode)
        {
            CActionSetLaserMode s_Action = (CActionSetLaserMode) p_Context.GetAction (CActionSetLaserMode.ActionID);
            s_Action.LaserMode = p_LaserMode;

            p_Context.ChangeState (CStateSettingLaserMode.Instance, s_Action);

        }

        /// <summary>
        /// The return value is held in s_WaitForInclinationEvent. If the requested mode already
        /// matches SensorData.LevelMode, nothing is sent: the command is answered with code 0, the
        /// state is kept, and the result is true. Otherwise CStateSettingLevelMode is entered, and
        /// the result is true only for Suspend or Resume. For example, switching from Resume to
        /// Suspend yields true, while switching to any other mode yields false.
        /// </summary>
        protected bool _SetLevelMode (StateMachineContext p_Context, ELevelMode p_LevelMode)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CSensorInterface s_Interface = (CSensorInterface) s_Implementation.GetInterface ();
            bool s_WaitForInclinationEvent;

            if (s_Interface.SensorData.LevelMode == p_LevelMode)
            {
                CCommandSensor s_Command = (CCommandSensor) p_Context.GetCurrentCommandContext ();

                s_WaitForInclinationEvent = true;

                s_Command.AssembleResult (new CResponse (ECommand.LevelMode, 0));
                p_Context.ChangeState (this);
            }
            else
            {
                CActionSetLevelMode s_Action = (CActionSetLevelMode) p_Context.GetAction (CActionSetLevelMode.ActionID);
                s_WaitForInclinationEvent = p_LevelMode == ELevelMode.Suspend || p_LevelMode == ELevelMode.Resume;

                s_Action.LevelMode = p_LevelMode;

                p_Context.ChangeState (CStateSettingLevelMode.Instance, s_Action);
            }

            return s_WaitForInclinationEvent;
        }

        /// <summary>
        /// The request is judged against whether the UDP live-image client is running. Disabling
        /// while it runs stops the client here, before CStateSettingImageMode is entered. Enabling
        /// while it is stopped enters that state without touching the client. Any other combination
        /// is treated as already satisfied: a warning is logged, ImageMode is answered with code 0,
        /// and the state is kept. This includes enabling while the client runs, or disabling while
        /// it is stopped.
        /// </summary>
        protected void _SetImageMode (StateMachineContext p_Context, EImageMode p_ImageMode)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CActionSetImageMode s_Action = (CActionSetImageMode) p_Context.GetAction (CActionSetImageMode.ActionID);
            s_Action.ImageMode = p_ImageMode;

            if (p_ImageMode == EImageMode.LiveImageDisabled && s_Implementation.IsUdpClientRunning () == true)
            {
                //
                // ACTION: stop udp socket
                //

                s_Implementation.StopUdpClient ();

                p_Context.ChangeState (CStateSettingImageMode.Instance, s_Action);
            }
            else if (p_ImageMode == EImageMode.LiveImageEnabled && s_Implementation.IsUdpClientRunning () == false)
            {
                //
                // ACTION: start udp socket
                //

                p_Context.ChangeState (CStateSettingImageMode.Instance, s_Action);
            }
            else
            {
                string s_State = s_Implementation.IsUdpClientRunning () == true ? "running" : "stopped";
                s_Implementation.Logger.Warn (string.Format ("UDP live image client was in state {0} when trying to set it to {1}", s_State, Enum.GetName (typeof (EImageMode), p_ImageMode)));

                CCommandSensor s_Command = (CCommandSensor) ((StateMachineContext) s_Implementation).GetCurrentCommandContext ();
                s_Command.AssembleResult (new CResponse (ECommand.ImageMode, 0));
                p_Context.ChangeState (this);
            }

        }

        /// <summary>
        /// Same pattern as _SetLaserMode: store the zoom on CActionSetImageZoom and enter
        /// CStateSettingImageZoom.
        /// </summary>
        protected void _SetImageZoom (StateMachineContext p_Context, EImageZoom p_ImageZoom)
        {
            CActionSetImageZoom s_Action = (CActionSetImageZoom) p_Context.GetAction (CActionSetImageZoom.ActionID);
            s_Action.ImageZoom = p_ImageZoom;

            p_Context.ChangeState (CStateSettingImageZoom.Instance, s_Action);
        }
    }

    /// <summary>
    /// Single shared instance: Instance is null until Create runs and again after Delete.
    /// </summary>
    internal class CStateCalibratingLevelSensor : CStateProcessing
    {
        private static CStateCalibratingLevelSensor _Instance;

        public static CStateCalibratingLevelSensor Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void Create ()
        {
            _Instance = new CStateCalibratingLevelSensor ();
        }

        public static void Delete ()
        {
            _Instance = null;
        }

        public override bool CalibrationFinished (StateMachineContext p_Context, CSensorEventCalibration p_Event)
        {
            bool s_WaitForInclinationEvent = true;

            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CCommandSensor s_Command = (CCommandSensor) p_Context.GetCurrentCommandContext ();
            s_Command.AssembleResult (new CResponse (ECommand.LevelMode, p_Event.ErrorCode));

            if (p_Event.IsError () == true)
            {
                s_Implementation.Logger.Warn (string.Format ("[lm C] failed with error @E{0:0000}", p_Event.ErrorCode));
            }

            p_Context.ChangeState (CStateMeasuringAngle.Instance, p_Context.GetAction (CActionMeasureAngle.ActionID));

            return s_WaitForInclinationEvent;
        }
        public override bool SystemMessage (StateMachineContext p_Context, CSensorEventSystemMessage p_Event)
        {
            CSensorImplementation s_Implementation = (CSensorImplementation) p_Context;
            CSensorStateMachineEngine s_Engine = (CSensorStateMachineEngine) p_Context.GetStateMachineEngine ();
            CCommandSensor s_Command = (CCommandSensor) p_Context.GetCurrentCommandContext ();

            // The return value depends only on whether the engine's CalibrationSyncObj is set, not
            // on the message. With a sync object present, the result is false.
            bool s_HandleEvent = s_Engine.CalibrationSyncObj != null;
            bool s_WaitForInclinationEvent = !s_HandleEvent;

            // Every branch below re-enters this state, so a system message never leaves
            // calibration here, unlike the base handler's OffLevel and initializing transitions. A
            // LevelSensorCalibrating warning is the only message kept silent; all others are
            // logged.
            s_Implementation.UpdateSystemMessage (p_Event);

            //
            // system warning occured
            if (p_Event.MessageType == ESystemMessage.Warning)
            {
                // TILT_CAL_FAIL (128)
                if (p_Event.GetSystemWarning () == ESystemWarning.LevelSensorCalibrating)
                {
                    p_Context.ChangeState (this);
                }
                else
                {
                    s_Implementation.Logger.Warn (string.Format ("unhandled system event (state={0} type={1} bit={2}) processed in state StateCalibratingLevelSensor", p_Event.MessageSet.ToString (), p_Event.MessageType.ToString (), p_Event.BitNumber));
                    p_Context.ChangeState (this);
                }
            }
            else
            {
                s_Implementation.Logger.Warn (string.Format ("unhandled system event (state={0} type={1} bit={2}) processed in state StateCalibratingLevelSensor", p_Event.MessageSet.ToString (), p_Event.MessageType.ToString (), p_Event.BitNumber));
                p_Context.ChangeState (this);
            }

            return s_WaitForInclinationEvent;
        }
    }
}
