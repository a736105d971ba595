/*
 * Implements the sensor's idle Ready state as a singleton. Each command override fetches the
 * matching action object from the context by its action ID, copies the call's arguments onto it,
 * and calls ChangeState with that command's working state and the action, so the arguments travel
 * with the action into the next state. Disconnect and PowerOff first stop data and channel
 * monitoring. If the UDP client is running, they also stop it and route through an extra state
 * whose image-mode action disables live image. Create must run before Instance is used, because
 * Instance is null until then and again after Delete.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using CyleNor.Core.AsyncSubsystem;
    using EventInterface;
    using HardwareInterface;
    using CyleNor.Core.ExceptionManagement;
    using System;
    using CyleNor.Sensor.CommandInterface;

    /// <summary>
    /// This state is the parent state for all working (command) states.
    /// </summary>
    internal class CStateReady : CStateProcessing
    {
        #region Singleton
        
        #region Variables

        /// <summary>
        /// Holds the single instance; it is null until Create runs and becomes null again after
        /// Delete.
        /// </summary>
        private static CStateReady _Instance;
        #endregion

        #region Properties

        /// <summary>
        /// Returns null before Create or after Delete. Working states such as
        /// CStateResettingUserCalibration hand this value to ChangeState, so Create has to have run
        /// first.
        /// </summary>
        public static CStateReady Instance
        {
            get { return _Instance; }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Replaces any earlier instance with a new object. Calling it twice leaves references
        /// taken after the first call pointing at an object Instance no longer returns.
        /// </summary>
        public static void Create()
        {
            _Instance = new CStateReady();
        }


        /// <summary>
        /// Clears the instance, so later reads of Instance return null until Create is called
        /// again.
        /// </summary>
        public static void Delete()
        {
            _Instance = null;
        }
        #endregion
        #endregion

        #region Methods, Events

        
        #region Methods

        /// <summary>
        /// Monitoring is stopped in both branches before the teardown path is picked. Which path
        /// follows depends only on whether the UDP client is still running.
        /// </summary>
        public override void Disconnect(StateMachineContext p_Context)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            sensor.StopDataMonitoring();
            sensor.StopChannelMonitoring();

            // The UDP client is stopped here first. The image-mode action is then set to
            // LiveImageDisabled and handed to CStateTerminatingProcessing instead of going
            // straight to the command-channel disconnect.
            if (sensor.IsUdpClientRunning())
            {
                sensor.StopUdpClient();
                CActionSetImageMode action = (CActionSetImageMode) p_Context.GetAction(CActionSetImageMode.ActionID);
                action.ImageMode = EImageMode.LiveImageDisabled;
                p_Context.ChangeState(CStateTerminatingProcessing.Instance, action);
            }
            else
            {
                // With no UDP client running, no image-mode step is needed, and the disconnect
                // action goes directly to CStateDisconnectingCommandChannel.
                p_Context.ChangeState(CStateDisconnectingCommandChannel.Instance, p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
            }
        }

        /// <summary>
        /// Commands without arguments, like this one, pass the action fetched by ID on unchanged.
        /// </summary>
        public override void ImageCenter(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateGettingImageCenter.Instance, p_Context.GetAction(CActionImageCenter.ActionID));
        }

		/// <summary>
		/// The requested resolution is written onto the action before the state change, so it
		/// reaches CStateGettingImageLevel with the action.
		/// </summary>
		public override void ImageLevel(StateMachineContext p_Context, EImageResolution p_Resolution)
		{
            CActionImageLevel action = (CActionImageLevel) p_Context.GetAction(CActionImageLevel.ActionID);
            action.ImageResolution = p_Resolution;
			p_Context.ChangeState(CStateGettingImageLevel.Instance, action);
		}

        /// <summary>
        /// Same pattern as ImageLevel: the resolution is stored on the snap action before switching
        /// to CStateGettingImageSnap.
        /// </summary>
        public override void ImageSnap(StateMachineContext p_Context, EImageResolution p_Resolution)
		{
            CActionImageSnap action = (CActionImageSnap) p_Context.GetAction(CActionImageSnap.ActionID);
            action.ImageResolution = p_Resolution;
			p_Context.ChangeState(CStateGettingImageSnap.Instance, action);
		}


        public override void MeasureIncline(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringIncline.Instance, p_Context.GetAction(CActionMeasureIncline.ActionID));
        }

        /// <summary>
        /// Only the raw incline measurement carries an argument: the mode is copied onto the action
        /// before the switch.
        /// </summary>
        public override void MeasureRawIncline(StateMachineContext p_Context, EMeasureRawInclineMode p_Mode)
        {
            CActionMeasureRawIncline l_Action = (CActionMeasureRawIncline)p_Context.GetAction(CActionMeasureRawIncline.ActionID);
            l_Action.Mode = p_Mode;
            p_Context.ChangeState(CStateMeasuringRawIncline.Instance, l_Action);
        }

        public override void MeasureAngle(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
        }

        public override void MeasureRawAngle(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringRawAngle.Instance, p_Context.GetAction(CActionMeasureRawAngle.ActionID));
        }

        public override void MeasurePolar(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringPolar.Instance, p_Context.GetAction(CActionMeasurePolar.ActionID));
        }

        public override void MeasureRawDistance(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringRawDistance.Instance, p_Context.GetAction(CActionMeasureRawDistance.ActionID));
        }

        /// <summary>
        /// Reports Ready to outside callers whatever the context holds.
        /// </summary>
        public override ESensorState GetExternalState()
        {
            return ESensorState.Ready;
        }

        /// <summary>
        /// Logs the axis and error code as a warning and puts a PositionAbsolute response with
        /// result 0 into the current command context. It then re-enters this same state through
        /// ChangeState(this) and returns true.
        /// </summary>
        public override bool MotorStopped(StateMachineContext p_Context, CSensorEventMotorStopped p_Event)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CCommandSensor cmd = (CCommandSensor) p_Context.GetCurrentCommandContext();

            sensor.Logger.Warn(string.Format("CStateReady::MotorStopped: axis={0} errorcode={1}", p_Event.Axis.ToString(), p_Event.ErrorCode));

            cmd.AssembleResult(new CResponse(ECommand.PositionAbsolute, 0));

            // ignore motor stop event without errors in "ready" state
            // => collimation processing might be ranning...
            p_Context.ChangeState(this);

            return true;
        }

        /// <summary>
        /// Horizontal writes only HzAngle and Vertical writes only VAngle; the other axis's angle
        /// field is not written here. Any other axis value, such as Both, logs a warning and gives
        /// both angles the same value. For example, Both with p_Angle 30 sets HzAngle and VAngle to
        /// 30.
        /// </summary>
        public override void PositionAbsolute(StateMachineContext p_Context, EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionPositionAbsolute action = (CActionPositionAbsolute) p_Context.GetAction(CActionPositionAbsolute.ActionID);
            action.Axis = p_Axis;
            action.AngleType = p_AngleType;
            
            if (p_Axis == EPositionAxis.Horizontal)
                action.HzAngle = p_Angle;
            else if (p_Axis == EPositionAxis.Vertical)
                action.VAngle = p_Angle;
            else
            {
                sensor.Logger.Warn(string.Format("trying to position absolute Hz and V by the same angle {0}", p_Angle));
                action.HzAngle = action.VAngle = p_Angle;
            }
            
            p_Context.ChangeState(CStatePAAccelerating.Instance, action);
        }

        /// <summary>
        /// This two-angle overload always sets Axis to Both and takes each angle separately, so it
        /// has no warning branch.
        /// </summary>
        public override void PositionAbsolute(StateMachineContext p_Context, double p_HzAngle, double p_VAngle, EPositionAngle p_AngleType)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionPositionAbsolute action = (CActionPositionAbsolute) p_Context.GetAction(CActionPositionAbsolute.ActionID);
            action.Axis = EPositionAxis.Both;
            action.HzAngle = p_HzAngle;
            action.VAngle = p_VAngle;
            action.AngleType = p_AngleType;
            
            p_Context.ChangeState(CStatePAAccelerating.Instance, action);
        }

        /// <summary>
        /// Only the axis is stored before the move to CStatePCAccelerating.
        /// </summary>
        public override void PositionGo(StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionPositionGo action = (CActionPositionGo) p_Context.GetAction(CActionPositionGo.ActionID);
            action.Axis = p_Axis;
            
            p_Context.ChangeState(CStatePCAccelerating.Instance, action);
        }

        /// <summary>
        /// Stores axis and direction on the direction action. The action goes to
        /// CStatePCSettingDirection together with an extra argument array holding true.
        /// </summary>
        public override void PositionAccelerate(StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity, EPositionDirection p_Direction)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionSetPositionDirection action = (CActionSetPositionDirection) p_Context.GetAction(CActionSetPositionDirection.ActionID);
            action.Axis = p_Axis;
            action.Direction = p_Direction;
            
            p_Context.ChangeState(CStatePCSettingDirection.Instance, action, new object[] { true });
        }

        /// <summary>
        /// Unlike the absolute overload, the axis that was not selected gets an explicit 0. For
        /// example, Vertical with 5 gives HzAngle 0 and VAngle 5. Any other axis value logs a
        /// warning and sets both angles to p_Angle.
        /// </summary>
        public override void PositionRelative(StateMachineContext p_Context, EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionPositionRelative action = (CActionPositionRelative) p_Context.GetAction(CActionPositionRelative.ActionID);
            action.Axis = p_Axis;
            action.AngleType = p_AngleType;

            if (p_Axis == EPositionAxis.Horizontal)
            {
                action.HzAngle = p_Angle;
                action.VAngle = 0;
            }
            else if (p_Axis == EPositionAxis.Vertical)
            {
                action.HzAngle = 0;
                action.VAngle = p_Angle;
            }
            else
            {
                sensor.Logger.Warn(string.Format("trying to position relative Hz and V by the same angle {0}", p_Angle));
                action.HzAngle = action.VAngle = p_Angle;
            }
            
            p_Context.ChangeState(CStatePRAccelerating.Instance, action);
        }

        /// <summary>
        /// Two-angle relative move: Axis is always Both and each angle is taken as given.
        /// </summary>
        public override void PositionRelative(StateMachineContext p_Context, double p_HzAngle, double p_VAngle, EPositionAngle p_AngleType)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionPositionRelative action = (CActionPositionRelative) p_Context.GetAction(CActionPositionRelative.ActionID);
            action.Axis = EPositionAxis.Both;
            action.HzAngle = p_HzAngle;
            action.VAngle = p_VAngle;
            action.AngleType = p_AngleType;
            
            p_Context.ChangeState(CStatePRAccelerating.Instance, action);
        }

        /// <summary>
        /// Axis and direction go onto the direction action, which is handed to
        /// CStateSettingPositionDirection without the extra argument that PositionAccelerate
        /// passes.
        /// </summary>
        public override void SetPositionDirection(StateMachineContext p_Context, EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            CActionSetPositionDirection action = (CActionSetPositionDirection) p_Context.GetAction(CActionSetPositionDirection.ActionID);
            action.Axis = p_Axis;
            action.Direction = p_Direction;
            
            p_Context.ChangeState(CStateSettingPositionDirection.Instance, action);
        }

        /// <summary>
        /// The action is fetched through the sensor cast, which is the same object as p_Context.
        /// </summary>
        public override void SetPositionVelocity(StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionSetPositionVelocity action = (CActionSetPositionVelocity) sensor.GetAction(CActionSetPositionVelocity.ActionID);
            action.Axis = p_Axis;
            action.Velocity = p_Velocity;
            
            p_Context.ChangeState(CStateSettingPositionVelocity.Instance, action);
        }

        public override void SetImageBrightness(StateMachineContext p_Context, EImageBrightness p_ImageBrightness)
        {
            CActionSetImageBrightness action = (CActionSetImageBrightness) p_Context.GetAction(CActionSetImageBrightness.ActionID);
            action.ImageBrightness = p_ImageBrightness;
            
            p_Context.ChangeState(CStateSettingImageBrightness.Instance, action);
        }

        /// <summary>
        /// Delegates to the _SetImageZoom helper instead of building the action here.
        /// </summary>
        public override void SetImageZoom(StateMachineContext p_Context, EImageZoom p_ImageZoom)
        {
            _SetImageZoom(p_Context, p_ImageZoom);
        }

        /// <summary>
        /// Same teardown order as Disconnect: monitoring is stopped first. With the UDP client
        /// running, the path goes through CStatePrePoweringOff with live image disabled; otherwise
        /// it goes directly to CStatePoweringOff with the power-off action.
        /// </summary>
        public override void PowerOff(StateMachineContext p_Context)
        {

            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            sensor.StopDataMonitoring();
            sensor.StopChannelMonitoring();

            if (sensor.IsUdpClientRunning())
            {
                sensor.StopUdpClient();
                CActionSetImageMode action = (CActionSetImageMode) p_Context.GetAction(CActionSetImageMode.ActionID);
                action.ImageMode = EImageMode.LiveImageDisabled;
                p_Context.ChangeState(CStatePrePoweringOff.Instance, action);
            }
            else
            {
                p_Context.ChangeState(CStatePoweringOff.Instance, p_Context.GetAction(CActionPowerOff.ActionID));
            }

        }

        /// <summary>
        /// The command string is passed through unchanged on the action to CStateExecutingSrv.
        /// </summary>
        public override void SrvExec(StateMachineContext p_Context, string p_Command)
        {
            CActionSrvExec action = (CActionSrvExec) p_Context.GetAction(CActionSrvExec.ActionID);
            action.Command = p_Command;
            
            p_Context.ChangeState(CStateExecutingSrv.Instance, action);
        }

        /// <summary>
        /// The action is picked by the runtime type of p_Value: an int selects SetIntegerValue, a
        /// double SetDoubleValue, and a string SetStringValue. Any other type throws
        /// NotSupportedException naming the data identifier, and so does a null value of any T,
        /// since is never matches null. For example, SetValue(ctx, id, 2.5) picks SetDoubleValue
        /// and moves to CStateSettingValue&lt;double&gt;.
        /// </summary>
        public override void SetValue<T>(StateMachineContext p_Context, EDataIdentifier p_Id, T p_Value)
        {
            CActionSetValue<T> action;

            if (p_Value is System.Int32)
                action = (CActionSetValue<T>) p_Context.GetAction((uint)EActionIdentifiers.SetIntegerValue);
            else if (p_Value is System.Double)
                action = (CActionSetValue<T>) p_Context.GetAction((uint)EActionIdentifiers.SetDoubleValue);
            else if (p_Value is System.String)
                action = (CActionSetValue<T>) p_Context.GetAction((uint)EActionIdentifiers.SetStringValue);
            else
            {
                throw new NotSupportedException("invalid data type for " + System.Enum.GetName(typeof(EDataIdentifier), p_Id));
            }

            // The data ID and value are written only once a matching action was found, so the
            // throwing branch leaves no action touched.
            action.DataID = p_Id;
            action.Value = p_Value;
            
            p_Context.ChangeState(CStateSettingValue<T>.Instance, action);
        }

        /// <summary>
        /// Changing face starts at CStateCFAccelerating with the change-face action as fetched.
        /// </summary>
        public override void ChangeFace(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateCFAccelerating.Instance, p_Context.GetAction(CActionChangeFace.ActionID));
        }

        public override void GetFace(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateGettingFace.Instance, p_Context.GetAction(CActionGetFace.ActionID));
        }

        /// <summary>
        /// The collimation inputs are copied one to one onto the action; no checks are made on the
        /// values here.
        /// </summary>
        public override void CalcCollimation(StateMachineContext p_Context, double p_RawHz, double p_RawV, double p_RawHz2, double p_CollTk)
        {
            CActionCalcCollimation action = (CActionCalcCollimation) p_Context.GetAction(CActionCalcCollimation.ActionID);
            action.RawHz = p_RawHz;
            action.RawV = p_RawV;
            action.RawHz2 = p_RawHz2;
            action.CollTk = p_CollTk;
            p_Context.ChangeState(CStateCalculatingCollimation.Instance, action);
        }

        /// <summary>
        /// The height-index inputs are copied onto the action unchanged before the switch to
        /// CStateCalculatingHeightIndex.
        /// </summary>
        public override void CalcHeightIndex(StateMachineContext p_Context, double p_RawV, double p_RawV2, double p_VIndTk)
        {
            CActionCalcHeightIndex action = (CActionCalcHeightIndex) p_Context.GetAction(CActionCalcHeightIndex.ActionID);
            action.RawV = p_RawV;
            action.RawV2 = p_RawV2;
            action.VIndTk = p_VIndTk;
            p_Context.ChangeState(CStateCalculatingHeightIndex.Instance, action);
        }

        /// <summary>
        /// All six tilt-axis inputs are copied onto the action unchanged before the switch to
        /// CStateCalculatingTiltAxis.
        /// </summary>
        public override void CalcTiltAxis(StateMachineContext p_Context, double p_RawHz, double p_V, double p_RawHz2, double p_V2, double p_Coll20, double p_CollTk)
        {
            CActionCalcTiltAxis action = (CActionCalcTiltAxis) p_Context.GetAction(CActionCalcTiltAxis.ActionID);
            action.RawHz = p_RawHz;
            action.V = p_V;
            action.RawHz2 = p_RawHz2;
            action.V2 = p_V2;
            action.Coll20 = p_Coll20;
            action.CollTk = p_CollTk;
            p_Context.ChangeState(CStateCalculatingTiltAxis.Instance, action);
        }

        /// <summary>
        /// Only the axis is stored before CStateGettingMotorStatus runs.
        /// </summary>
        public override void GetMotorStatus(StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            CActionGetMotorStatus action = (CActionGetMotorStatus) p_Context.GetAction(CActionGetMotorStatus.ActionID);
            action.Axis = p_Axis;
            
            p_Context.ChangeState(CStateGettingMotorStatus.Instance, action);
        }

        public override void Ping(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStatePinging.Instance, p_Context.GetAction(CActionPing.ActionID));
        }

        /// <summary>
        /// Stores the pin action and number on the action fetched by CActionPin.ActionID.
        /// CStateProcessingPinStatus fetches an action by the same ID and logs its PinAction.
        /// </summary>
        public override void Pin(StateMachineContext p_Context, EPinAction p_Action, int p_Pin)
        {
            CActionPin action = (CActionPin) p_Context.GetAction(CActionPin.ActionID);
            
            action.PinAction = p_Action;
            action.Pin = p_Pin;
            
            p_Context.ChangeState(CStateProcessingPin.Instance, action);
        }

        /// <summary>
        /// Same pattern as Pin: the PUK action and value are stored before the switch to
        /// CStateProcessingPuk.
        /// </summary>
        public override void Puk(StateMachineContext p_Context, EPukAction p_Action, int p_Puk)
        {
            CActionPuk action = (CActionPuk) p_Context.GetAction(CActionPuk.ActionID);
            
            action.PukAction = p_Action;
            action.Puk = p_Puk;
            
            p_Context.ChangeState(CStateProcessingPuk.Instance, action);
        }

        /// <summary>
        /// The analysis mode is stored as a plain int on the action.
        /// </summary>
        public override void AnalyseCameraImage(StateMachineContext p_Context, int p_Mode)
        {
            CActionAnalyseCameraImage action = (CActionAnalyseCameraImage) p_Context.GetAction(CActionAnalyseCameraImage.ActionID);
            action.Mode = p_Mode;
            
            p_Context.ChangeState(CStateAnalysingCameraImage.Instance, action);
        }

        /// <summary>
        /// The subsystem to save is stored on the action that CStateSavingValues later fetches by
        /// the same ID.
        /// </summary>
        public override void SaveValues(StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            CActionSaveValues action = (CActionSaveValues) p_Context.GetAction(CActionSaveValues.ActionID);
            action.Subsystem = p_Subsystem;
            
            p_Context.ChangeState(CStateSavingValues.Instance, action);
        }

        /// <summary>
        /// The subsystem is stored on the action that CStateSavingUserCalibration later fetches by
        /// the same ID.
        /// </summary>
        public override void SaveUserCalibration(StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            CActionSaveUserCalibration action = (CActionSaveUserCalibration) p_Context.GetAction(CActionSaveUserCalibration.ActionID);
            action.Subsystem = p_Subsystem;
            
            p_Context.ChangeState(CStateSavingUserCalibration.Instance, action);
        }

        /// <summary>
        /// The subsystem is stored on the action that CStateResettingUserCalibration fetches in its
        /// Do.
        /// </summary>
        public override void ResetUserCalibration(StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            CActionResetUserCalibration action = (CActionResetUserCalibration) p_Context.GetAction(CActionResetUserCalibration.ActionID);
            action.Subsystem = p_Subsystem;
            
            p_Context.ChangeState(CStateResettingUserCalibration.Instance, action);
        }
        #endregion
        
        /// <summary>
        /// Temperatures need no argument, so the fetched action is passed on as is.
        /// </summary>
        public override void GetTemperatures(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateGettingTemperatures.Instance, p_Context.GetAction(CActionGetTemperature.ActionID));
        }
		
        #endregion
    }
}
