/*
 * Defines the root class of every sensor state. It has one virtual handler per client command and
 * per hardware event, each receiving the state machine context. By default every handler throws
 * ExceptionInvalidState built from the context's ID. A command or event is therefore accepted only
 * in states that override its handler, and reaching any other state raises an error instead of
 * being ignored. The one abstract member, GetExternalState, makes each concrete state declare the
 * ESensorState it reports outward.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal abstract class CStateSensor : SubsystemState
    {
        /// <summary>
        /// Maps the internal state to the externally visible ESensorState; for example,
        /// CStateProcessing returns Ready.
        /// </summary>
        public abstract ESensorState GetExternalState ();

        /// <summary>
        /// Connection commands: only states that can start or end a session override these.
        /// </summary>
        public virtual void Connect (StateMachineContext p_Context, ENetworkAccess p_NetworkAccess)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void Disconnect (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Image acquisition commands; the two resolution variants receive the requested
        /// EImageResolution unchanged.
        /// </summary>
        public virtual void ImageCenter (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void ImageLevel (StateMachineContext p_Context, EImageResolution p_Resolution)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void ImageSnap (StateMachineContext p_Context, EImageResolution p_Resolution)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Measurement commands; the raw incline variant also takes an EMeasureRawInclineMode.
        /// </summary>
        public virtual void MeasureIncline (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void MeasureRawIncline (StateMachineContext p_Context, EMeasureRawInclineMode p_Mode)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void MeasureAngle (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void MeasureRawAngle (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void MeasurePolar (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void MeasureRawDistance (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Returns a bool. In CStateProcessing this is true when the requested mode already holds,
        /// or when it is Suspend or Resume.
        /// </summary>
        public virtual bool SetLevelMode (StateMachineContext p_Context, ELevelMode p_LevelMode)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SetLaserMode (StateMachineContext p_Context, ELaserMode p_LaserMode)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SetImageMode (StateMachineContext p_Context, EImageMode p_ImageMode)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SetImageBrightness (StateMachineContext p_Context, EImageBrightness p_ImageBrightness)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SetImageZoom (StateMachineContext p_Context, EImageZoom p_ImageZoom)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Motor positioning commands, addressed per EPositionAxis with a velocity or direction.
        /// </summary>
        public virtual void SetPositionVelocity (StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SetPositionDirection (StateMachineContext p_Context, EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PositionGo (StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Returns a bool; CStateProcessing stops its position timer first and always returns
        /// false.
        /// </summary>
        public virtual bool PositionStop (StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PositionAbsolute (StateMachineContext p_Context, EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// The overloads differ by whether one axis angle or both Hz and V angles are given, each
        /// with an EPositionAngle type.
        /// </summary>
        public virtual void PositionAbsolute (StateMachineContext p_Context, double p_Hz, double p_V, EPositionAngle p_AngleType)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PositionRelative (StateMachineContext p_Context, double p_Hz, double p_V, EPositionAngle p_AngleType)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PositionRelative (StateMachineContext p_Context, EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PositionAccelerate (StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity, EPositionDirection p_Direction)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void PowerOff (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SrvExec (StateMachineContext p_Context, string p_Command)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Generic so that one handler covers any value type stored under an EDataIdentifier.
        /// </summary>
        public virtual void SetValue<T> (StateMachineContext p_Context, EDataIdentifier p_Id, T p_Value)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void GetValue (StateMachineContext p_Context, EDataIdentifier p_Id)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void ChangeFace (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void GetFace (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Calculation requests take raw angle readings and existing correction values as plain
        /// doubles.
        /// </summary>
        public virtual void CalcCollimation (StateMachineContext p_Context, double p_RawHz, double p_RawV, double p_RawHz2, double p_CollTk)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void CalcHeightIndex (StateMachineContext p_Context, double p_RawV, double p_RawV2, double p_VIndTk)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void CalcTiltAxis (StateMachineContext p_Context, double p_RawHz, double p_V, double p_RawHz2, double p_V2, double p_Coll20, double p_CollTk)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void GetMotorStatus (StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void Ping (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Pin and Puk both take an action enum and an integer code.
        /// </summary>
        public virtual void Pin (StateMachineContext p_Context, EPinAction p_Action, int p_Pin)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void Puk (StateMachineContext p_Context, EPukAction p_Action, int p_Puk)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void AnalyseCameraImage (StateMachineContext p_Context, int p_Mode)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Persistence commands, each scoped to one ESensorSubsystem.
        /// </summary>
        public virtual void SaveValues (StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void SaveUserCalibration (StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void ResetUserCalibration (StateMachineContext p_Context, ESensorSubsystem p_Subsystem)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Hardware event handlers. An event arriving in a state without an override throws, just
        /// like an unsupported command. In CStateProcessing, InclinationLevelChanged returns true,
        /// SystemMessage returns false, and CalibrationFinished in CStateCalibratingLevelSensor
        /// returns true.
        /// </summary>
        public virtual bool MotorStopped (StateMachineContext p_Context, CSensorEventMotorStopped p_Event)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void BatteryStateChanged (StateMachineContext p_Context, CSensorEventBatteryStateChanged p_Event)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual bool SystemMessage (StateMachineContext p_Context, CSensorEventSystemMessage p_Event)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual bool InclinationLevelChanged (StateMachineContext p_Context, CSensorEventInclinationPlaneChanged p_Event)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual bool CalibrationFinished (StateMachineContext p_Context, CSensorEventCalibration p_Event)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        /// <summary>
        /// Status queries; CStateProcessing overrides GetBatteryState only, so GetTemperatures
        /// still throws there.
        /// </summary>
        public virtual void GetBatteryState (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }

        public virtual void GetTemperatures (StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState (p_Context.GetContextID ());
        }
    }
}
