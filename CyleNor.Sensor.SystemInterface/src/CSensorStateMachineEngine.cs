/*
 * Builds and tears down the sensor state machine, supplies its actions, and keeps track of the
 * client sync objects that wait for sensor notifications. BuildStateMachine creates a singleton
 * for each state and returns the created state as the starting point. CreateActions binds every
 * action to the shared context, and DeleteStateMachine nulls the singletons in the same order they
 * were created. Objects for level change, calibration and per-axis stops are read and written
 * under lock(this). States gather them into a SyncObjArray through the Get and Add methods, then
 * drop the signalled ones through the Clear methods. State changes are logged and published as an
 * external state, and cleanup hands the cleanup exception to every held object.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface 
{
    /// <summary>
    /// Overrides the base engine's hooks for building, supplying actions, tearing down, reacting to
    /// state changes and cleanup. It also adds the sync-object bookkeeping that sensor
    /// notifications need.
    /// </summary>
    internal class CSensorStateMachineEngine : StateMachineEngine
    {
        /// <summary>
        /// Pending client waits, one per kind of notification; null means nobody is waiting. The
        /// properties, Add methods and Clear methods all take lock(this) before touching these
        /// fields.
        /// </summary>
        private SyncObject _LevelChangedSyncObj = null;
        private SyncObject _CalibrationSyncObj = null;
        private SyncObject _StopHSyncObj = null;
        private SyncObject _StopVSyncObj = null;
        private SyncObject _StopBSyncObj = null;

        /// <summary>
        /// The client object that a level change releases; it is collected through
        /// AddLevelChangedSyncObjToSignal.
        /// </summary>
        public SyncObject LevelChangedSyncObj
        {
            get
            {
                SyncObject syncObj;
                // The lock orders this read with the setter and with the Add and Clear methods,
                // which take the same lock.
                lock(this)
                {
                    syncObj = this._LevelChangedSyncObj;
                }
                return syncObj;
            }
            set
            {
                lock(this)
                {
                    // Replacing a pending object cancels it. The earlier waiter receives an
                    // IdeCommandCancelled exception rather than being dropped, so assigning null
                    // also cancels any client that is still waiting.
                    if(this._LevelChangedSyncObj != null)
                    {
                        this._LevelChangedSyncObj.AttachException(new CExceptionSensorInterface(ID.IdeCommandCancelled));
                        this._LevelChangedSyncObj = null;
                    }
                    this._LevelChangedSyncObj = value;
                }
            }
        }

        /// <summary>
        /// The client object released when calibration finishes. Unlike LevelChangedSyncObj, the
        /// setter overwrites any existing object without attaching an exception to it.
        /// </summary>
        public SyncObject CalibrationSyncObj
        {
            get
            {
                SyncObject syncObj;
                lock(this)
                {
                    syncObj = this._CalibrationSyncObj;
                }
                return syncObj;
            }
            set
            {
                lock(this)
                {
                    this._CalibrationSyncObj = value;
                }
            }
        }

        /// <summary>
        /// Stop object for EPositionAxis.Horizontal. AddStopSyncObjsToSignal uses it in preference
        /// to StopBSyncObj when that axis stops.
        /// </summary>
        public SyncObject StopHSyncObj
        {
            get
            {
                SyncObject syncObj;
                lock(this)
                {
                    syncObj = this._StopHSyncObj;
                }
                return syncObj;
            }
            set
            {
                lock(this)
                {
                    this._StopHSyncObj = value;
                }
            }
        }

        /// <summary>
        /// Stop object for EPositionAxis.Vertical. AddStopSyncObjsToSignal uses it in preference to
        /// StopBSyncObj when that axis stops.
        /// </summary>
        public SyncObject StopVSyncObj
        {
            get
            {
                SyncObject syncObj;
                lock(this)
                {
                    syncObj = this._StopVSyncObj;
                }
                return syncObj;
            }
            set
            {
                lock(this)
                {
                    this._StopVSyncObj = value;
                }
            }
        }

        /// <summary>
        /// Stop object for EPositionAxis.Both. It is also the fallback for a single axis that has
        /// no stop object of its own.
        /// </summary>
        public SyncObject StopBSyncObj
        {
            get
            {
                SyncObject syncObj;
                lock(this)
                {
                    syncObj = this._StopBSyncObj;
                }
                return syncObj;
            }
            set
            {
                lock(this)
                {
                    this._StopBSyncObj = value;
                }
            }
        }

        /// <summary>
        /// All setup goes through the base constructor. The context it receives is read back here
        /// as _Context, both by the actions and by the casts to CSensorImplementation.
        /// </summary>
        public CSensorStateMachineEngine(StateMachineContext context) : base(context)
        {
        }

        /// <summary>
        /// Each Create call fills a state's static Instance. States move to one another through
        /// those properties, for example CStateReady.Instance, so a state whose Create is skipped
        /// would be handed over as null.
        /// </summary>
        protected override State BuildStateMachine()
        {
            //Internal states
            CStateCreated.Create();
            CStateTerminated.Create();
            CStateDisconnected.Create();
            CStateInitialisingPlatform.Create();
            CStateUninitialisingPlatform.Create();
            CStateDisconnectingCommandChannel.Create();
            CStateConnectingCommandChannel.Create();
            CStateDisconnectingEventChannel.Create();
            CStateConnectingEventChannel.Create();
            CStatePingingEventChannel.Create();
            CStateSecurityGettingPinStatus.Create();
            CStateSecurityPinRequired.Create();
            CStateSecurityPukRequired.Create();
            CStateSecurityLocked.Create();
            CStateSecurityCheckingPin.Create();
            CStateSecurityCheckingPuk.Create();
            CStateInitSettingMotorPolling.Create();
            CStateInitGettingSerialNumber.Create();
            CStateInitGettingEquipmentNumber.Create();
            CStateInitGettingWlanChannelNumber.Create();
            CStateInitGettingOperationHours.Create();
            CStateInitGettingSystemErrors.Create();
            CStateInitGettingSystemWarnings.Create();
            CStateInitGettingLevelSensitivity.Create();
            CStateInitGettingBatteryState.Create();
            CStateInitSettingLaserMode.Create();
            CStateInitSettingImageMode.Create();
            CStateInitSettingImageBrightness.Create();
            CStateInitSettingImageZoom.Create();
            CStateInitUnlockingCompensator.Create();
            CStateInitMeasuringAngle.Create();
            CStateInitialized.Create();
            CStateReady.Create();
            CStateProcessingPin.Create();
            CStateProcessingPuk.Create();
            CStateProcessingPinStatus.Create();
            CStateSettingLevelMode.Create();
            CStateCalibratingLevelSensor.Create();
            CStateOffLevel.Create();
            CStatePinging.Create();
            CStateAnalysingCameraImage.Create();
            CStateSettingImageMode.Create();
            CStateSettingLaserMode.Create();
            CStateGettingLevelStatus.Create();
            CStateMeasuringIncline.Create();
            CStateMeasuringRawIncline.Create();
            CStateMeasuringAngle.Create();
            CStateMeasuringRawAngle.Create();
            CStateMeasuringPolar.Create();
            CStateMeasuringRawDistance.Create();
            CStateTerminatingProcessing.Create();
            CStateSettingPositionVelocity.Create();
            CStateSettingPositionDirection.Create();
            CStatePCSettingDirection.Create();
            CStatePCSettingVelocity.Create();
            CStatePCMoving.Create();
            CStatePCStopping.Create();
            CStatePCAccelerating.Create();
            CStateMoving.Create();
            CStateStopping.Create();
            CStatePAAccelerating.Create();
            CStatePRAccelerating.Create();
            CStateCFAccelerating.Create();
            CStateGettingFace.Create();
            CStateGettingMotorStatus.Create();
            CStateGettingTemperatures.Create();
            CStateGettingBatteryState.Create();
            CStateGettingImageCenter.Create();
            CStateSettingImageZoom.Create();
            CStateSettingImageBrightness.Create();
            CStateGettingImageLevel.Create();
            CStateGettingImageSnap.Create();
            CStateExecutingSrv.Create();
            CStatePrePoweringOff.Create();
            CStatePoweringOff.Create();
            CStateGettingValue.Create();
            // CStateSettingValue is created once for each value type it handles: int, double and
            // string. These match the three CActionSetValue actions in CreateActions.
            CStateSettingValue<int>.Create();
            CStateSettingValue<double>.Create();
            CStateSettingValue<string>.Create();
            CStateSavingValues.Create();
            CStateSavingUserCalibration.Create();
            CStateResettingUserCalibration.Create();
            CStateCalculatingCollimation.Create();
            CStateCalculatingHeightIndex.Create();
            CStateCalculatingTiltAxis.Create();
            // CStateCreated is returned as the initial state of the machine.
            return CStateCreated.Instance;
        }

        protected override Action[] CreateActions()
        {
            // Every action shares this engine's context. The three CActionSetValue instances are
            // built from one generic class, so each receives its own explicit identifier from
            // EActionIdentifiers. The states look up the other actions by their class's ActionID.
            Action[] acts =
                {
                    new CActionConnectCommandChannel(this._Context),
                    new CActionDisconnectCommandChannel(this._Context),
                    new CActionConnectEventChannel(this._Context),
                    new CActionPingEventChannel(this._Context),
                    new CActionDisconnectEventChannel(this._Context),
                    new CActionPing(this._Context),
                    new CActionPin(this._Context),
                    new CActionPuk(this._Context),
                    new CActionAnalyseCameraImage(this._Context),
                    new CActionImageCenter(this._Context),
                    new CActionImageLevel(this._Context),
                    new CActionImageSnap(this._Context),
                    new CActionSetImageMode(this._Context),
                    new CActionSetImageBrightness(this._Context),
                    new CActionSetImageZoom(this._Context),
                    new CActionMeasureIncline(this._Context),
                    new CActionMeasureRawIncline(this._Context),
                    new CActionMeasureAngle(this._Context),
                    new CActionMeasureRawAngle(this._Context),
                    new CActionMeasurePolar(this._Context),
                    new CActionMeasureRawDistance(this._Context),
                    new CActionSetLevelMode(this._Context),
                    new CActionSetLaserMode(this._Context),
                    new CActionSetPositionVelocity(this._Context),
                    new CActionSetPositionDirection(this._Context),
                    new CActionPositionAbsolute(this._Context),
                    new CActionPositionRelative(this._Context),
                    new CActionPositionGo(this._Context),
                    new CActionPositionStop(this._Context),
                    new CActionGetMotorStatus(this._Context),
                    new CActionGetTemperature(this._Context),
                    new CActionGetBatteryState(this._Context),
                    new CActionChangeFace(this._Context),
                    new CActionGetFace(this._Context),
                    new CActionCalcCollimation(this._Context),
                    new CActionCalcHeightIndex(this._Context),
                    new CActionCalcTiltAxis(this._Context),
                    new CActionPowerOff(this._Context),
                    new CActionSrvExec(this._Context),
                    new CActionGetValue(this._Context),
                    new CActionSetValue<Int32>((uint)EActionIdentifiers.SetIntegerValue, this._Context),
                    new CActionSetValue<Double>((uint)EActionIdentifiers.SetDoubleValue, this._Context),
                    new CActionSetValue<String>((uint)EActionIdentifiers.SetStringValue, this._Context),
                    new CActionSaveValues(this._Context),
                    new CActionSaveUserCalibration(this._Context),
                    new CActionResetUserCalibration(this._Context),
                    new CActionInitialisePlatform(this._Context),
	                new CActionUninitialisePlatform(this._Context),
                };

            return acts;
        }

        /// <summary>
        /// Mirrors BuildStateMachine by nulling each state singleton. After this, Instance returns
        /// null for every state until BuildStateMachine runs again.
        /// </summary>
        public override void DeleteStateMachine()
        {
            //Internal states
            CStateCreated.Delete();
            CStateTerminated.Delete();
            CStateDisconnected.Delete();
            CStateInitialisingPlatform.Delete();
            CStateUninitialisingPlatform.Delete();
            CStateDisconnectingCommandChannel.Delete();
            CStateConnectingCommandChannel.Delete();
            CStateDisconnectingEventChannel.Delete();
            CStateConnectingEventChannel.Delete();
            CStatePingingEventChannel.Delete();
            CStateSecurityGettingPinStatus.Delete();
            CStateSecurityPinRequired.Delete();
            CStateSecurityPukRequired.Delete();
            CStateSecurityLocked.Delete();
            CStateSecurityCheckingPin.Delete();
            CStateSecurityCheckingPuk.Delete();
            CStateInitSettingMotorPolling.Delete();
            CStateInitGettingSerialNumber.Delete();
            CStateInitGettingEquipmentNumber.Delete();
            CStateInitGettingWlanChannelNumber.Delete();
            CStateInitGettingOperationHours.Delete();
            CStateInitGettingSystemErrors.Delete();
            CStateInitGettingSystemWarnings.Delete();
            CStateInitGettingLevelSensitivity.Delete();
            CStateInitGettingBatteryState.Delete();
            CStateInitSettingLaserMode.Delete();
            CStateInitSettingImageMode.Delete();
            CStateInitSettingImageBrightness.Delete();
            CStateInitSettingImageZoom.Delete();
            CStateInitUnlockingCompensator.Delete();
            CStateInitMeasuringAngle.Delete();
            CStateInitialized.Delete();
            CStateReady.Delete();
            CStateProcessingPin.Delete();
            CStateProcessingPuk.Delete();
            CStateProcessingPinStatus.Delete();
            CStateSettingLevelMode.Delete();
            CStateCalibratingLevelSensor.Delete();
            CStateOffLevel.Delete();
            CStatePinging.Delete();
            CStateAnalysingCameraImage.Delete();
            CStateSettingImageMode.Delete();
            CStateSettingLaserMode.Delete();
            CStateGettingLevelStatus.Delete();
            CStateMeasuringIncline.Delete();
            CStateMeasuringRawIncline.Delete();
            CStateMeasuringAngle.Delete();
            CStateMeasuringRawAngle.Delete();
            CStateMeasuringPolar.Delete();
            CStateMeasuringRawDistance.Delete();
            CStateTerminatingProcessing.Delete();
            CStateSettingPositionVelocity.Delete();
            CStateSettingPositionDirection.Delete();
            CStatePCSettingDirection.Delete();
            CStatePCSettingVelocity.Delete();
            CStatePCMoving.Delete();
            CStatePCStopping.Delete();
            CStatePCAccelerating.Delete();
            CStateMoving.Delete();
            CStateStopping.Delete();
            CStatePAAccelerating.Delete();
            CStatePRAccelerating.Delete();
            CStateCFAccelerating.Delete();
            CStateGettingFace.Delete();
            CStateGettingMotorStatus.Delete();
            CStateGettingTemperatures.Delete();
            CStateGettingBatteryState.Delete();
            CStateGettingImageCenter.Delete();
            CStateSettingImageZoom.Delete();
            CStateSettingImageBrightness.Delete();
            CStateGettingImageLevel.Delete();
            CStateGettingImageSnap.Delete();
            CStateExecutingSrv.Delete();
            CStatePrePoweringOff.Delete();
            CStatePoweringOff.Delete();
            CStateGettingValue.Delete();
            CStateSettingValue<int>.Delete();
            CStateSettingValue<double>.Delete();
            CStateSettingValue<string>.Delete();
            CStateSavingValues.Delete();
            CStateSavingUserCalibration.Delete();
            CStateResettingUserCalibration.Delete();
            CStateCalculatingCollimation.Delete();
            CStateCalculatingHeightIndex.Delete();
            CStateCalculatingTiltAxis.Delete();
            // Once the states are released, the base step object is signalled and then
            // synchronized. This is the same signal-then-synchronize pair that the Get methods
            // below apply to their arrays.
            base._StepSyncObj.SignalCompletion();
            base._StepSyncObj.Synchronize();
        }

        protected override void OnStateChange(State p_State, object[] p_Parameters)
        {
            // The casts require the context to be a CSensorImplementation and every state passed
            // in to be a CStateSensor; any other type throws InvalidCastException.
            CSensorImplementation context = (CSensorImplementation)base._Context;
            CSensorInterface sensorInterface = (CSensorInterface)context.GetInterface();

            // Each transition is logged at debug level, using the state's string form.
            context.Logger.Debug("StateChange: " + p_State);

            CStateSensor sensorState = (CStateSensor)p_State;
            // Outside code sees the state's external mapping from GetExternalState, not the
            // internal state object itself.
            sensorInterface.AccessibleSensorData.State = sensorState.GetExternalState();
        }

        public override void Cleanup(ExceptionCleanup p_Exception)
        {
            // The base cleanup runs first, then the sensor-specific objects receive the same
            // exception.
            base.Cleanup(p_Exception);

            // Each field is passed by ref, so the helper can both attach the exception and replace
            // the field that holds the object.
            base.AttachException(ref this._LevelChangedSyncObj, p_Exception);
            base.AttachException(ref this._CalibrationSyncObj, p_Exception);
            base.AttachException(ref this._StopBSyncObj, p_Exception);
            base.AttachException(ref this._StopHSyncObj,p_Exception);
            base.AttachException(ref this._StopVSyncObj,p_Exception);            
        }

        /// <summary>
        /// Hands the array over to the level-change notification. Whatever the array held from an
        /// earlier step is signalled, synchronized and cleared first, so afterwards it contains at
        /// most the current level-change object.
        /// </summary>
        internal void GetLevelChangedSyncObjToSignal(ref SyncObjArray p_SyncObjArray)
        {
            CSensorImplementation impl = (CSensorImplementation)this._Context;

            // Signalling before Clear means objects collected earlier are completed rather than
            // lost when the array is reused.
            p_SyncObjArray.SignalCompletion();
            p_SyncObjArray.Synchronize();
            p_SyncObjArray.Clear();

            this.AddLevelChangedSyncObjToSignal(ref p_SyncObjArray);
        }

        /// <summary>
        /// Same reset-then-collect pattern as GetLevelChangedSyncObjToSignal, but for the
        /// calibration object.
        /// </summary>
        internal void GetCalibrationFinishedSyncObjToSignal(ref SyncObjArray p_SyncObjArray)
        {
            CSensorImplementation impl = (CSensorImplementation)this._Context;

            p_SyncObjArray.SignalCompletion();
            p_SyncObjArray.Synchronize();
            p_SyncObjArray.Clear();

            this.AddCalibrationSyncObjToSignal(ref p_SyncObjArray);
        }

        /// <summary>
        /// Adds the object only when a client is waiting. The field stays set here;
        /// ClearLevelChangedSyncObj removes it afterwards.
        /// </summary>
        internal void AddLevelChangedSyncObjToSignal(ref SyncObjArray p_SyncObjArray)
        {
            lock(this)
            {
                if(this._LevelChangedSyncObj != null)
                {
                    p_SyncObjArray.Add(this._LevelChangedSyncObj);
                }
            }
        }

        /// <summary>
        /// Adds the calibration object if one is pending, and leaves the field set for
        /// ClearCalibrationSyncObj.
        /// </summary>
        private void AddCalibrationSyncObjToSignal(ref SyncObjArray p_SyncObjArray)
        {
            lock(this)
            {
                if(this._CalibrationSyncObj != null)
                {
                    p_SyncObjArray.Add(this._CalibrationSyncObj);
                }
            }
        }

        /// <summary>
        /// Completes and empties the array, then refills it with the stop objects that belong to
        /// the given axis.
        /// </summary>
        internal void GetStopSyncObjsToSignal(EPositionAxis p_Axis, ref SyncObjArray p_SyncObjArray)
        {
            CSensorImplementation impl = (CSensorImplementation)this._Context;

            p_SyncObjArray.SignalCompletion();
            p_SyncObjArray.Synchronize();
            p_SyncObjArray.Clear();

            this.AddStopSyncObjsToSignal(p_Axis, ref p_SyncObjArray);
        }

        /// <summary>
        /// Chooses the stop waiters to release when the given axis stops. The base client object is
        /// included only once no axis will still be moving.
        /// </summary>
        internal void AddStopSyncObjsToSignal(EPositionAxis p_Axis, ref SyncObjArray p_SyncObjArray)
        {
            CSensorImplementation impl = (CSensorImplementation)this._Context;

            lock(this)
            {
                // Example: when Vertical stops while Horizontal is still running, this is false
                // and the client is not signalled. When Vertical stops after Horizontal is already
                // Stopped, this is true. Both is always true.
                bool setClientSyncObj = 
                    (p_Axis == EPositionAxis.Both) ||
                    ((p_Axis == EPositionAxis.Vertical) && (impl.IsAxisInState(EPositionAxis.Horizontal, EAxisState.Stopped))) ||
                    ((p_Axis == EPositionAxis.Horizontal) && (impl.IsAxisInState(EPositionAxis.Vertical, EAxisState.Stopped)));

                if(setClientSyncObj)
                {
                    base.AddClientSyncObjToSignal(ref p_SyncObjArray);
                }

                // A single axis prefers its own stop object and falls back to StopBSyncObj. Both
                // adds StopBSyncObj only, so a pending StopHSyncObj or StopVSyncObj is not added
                // for Both.
                switch (p_Axis)
                {
                    case EPositionAxis.Horizontal:
                        if(this._StopHSyncObj != null)
                        {
                            p_SyncObjArray.Add(this._StopHSyncObj);
                        }
                        else
                        {
                            if(this._StopBSyncObj != null)
                            {
                                p_SyncObjArray.Add(this._StopBSyncObj);
                            }
                        }
                        break;

                    case EPositionAxis.Vertical:
                        if(this._StopVSyncObj != null)
                        {
                            p_SyncObjArray.Add(this._StopVSyncObj);
                        }
                        else
                        {
                            if(this._StopBSyncObj != null)
                            {
                                p_SyncObjArray.Add(this._StopBSyncObj);
                            }
                        }
                        break;

                    case EPositionAxis.Both:
                        if(this._StopBSyncObj != null)
                        {
                            p_SyncObjArray.Add(this._StopBSyncObj);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Drops each stop field whose object appears in the signalled array. Entries not held in
        /// any field, such as the client object, are ignored.
        /// </summary>
        internal void ClearStopSyncObjs(SyncObjArray p_SyncObjArray)
        {
            lock(this)
            foreach (SyncObject syncObj in p_SyncObjArray)
            {
                // Fields are compared with == in B, H, V order. The continue stops checking after
                // the first match for each array entry.
                if (syncObj == this._StopBSyncObj)
                {
                    this._StopBSyncObj = null; continue;
                }
                if (syncObj == this._StopHSyncObj)
                {
                    this._StopHSyncObj = null; continue;
                }
                if (syncObj == this._StopVSyncObj)
                {
                    this._StopVSyncObj = null; continue;
                }
            }
        }

        /// <summary>
        /// The field is nulled only if it still holds the object that was signalled. A newer object
        /// assigned through LevelChangedSyncObj after collection survives.
        /// </summary>
        internal void ClearLevelChangedSyncObj(SyncObjArray p_SyncObjArray)
        {
            lock(this)
            foreach (SyncObject syncObj in p_SyncObjArray)
            {
                if (syncObj == this._LevelChangedSyncObj)
                {
                    this._LevelChangedSyncObj = null; 
                }
            }
        }

        /// <summary>
        /// Matches by reference like ClearLevelChangedSyncObj, so a calibration object set after
        /// collection stays pending.
        /// </summary>
        internal void ClearCalibrationSyncObj(SyncObjArray p_SyncObjArray)
        {
            lock(this)
            foreach (SyncObject syncObj in p_SyncObjArray)
            {
                if (syncObj == this._CalibrationSyncObj)
                {
                    this._CalibrationSyncObj = null; 
                }
            }
        }

    }
}
