/*
 * Defines a generic singleton state, one per value type T, that completes a set-value request. Do
 * picks the integer, double or string set-value action that matches T and waits on its server sync
 * object without a timeout argument. It then translates the reply, hands it to the current
 * set-value command and releases the action. A successful tilt-sensitivity write is mirrored into
 * the sensor, and errors are logged; both paths then return to Ready. Unlike the other setting
 * states, there is no exception handling here.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// CStateSettingValue
    /// </summary>
    /// <typeparam name="T">Type of DataContainer value.</typeparam>
    internal class CStateSettingValue<T> : CStateProcessing
    {
        /// <summary>
        /// Each closed type, such as CStateSettingValue&lt;Double&gt;, has its own static field, so
        /// Create must run separately for each T.
        /// </summary>
        private static CStateSettingValue<T> _Instance = null;
        public static CStateSettingValue<T> Instance
        {
            get
            {
                return CStateSettingValue<T>._Instance;
            }
        }

        public static void Create()
        {
            CStateSettingValue<T>._Instance = new CStateSettingValue<T>();
        }

        public static void Delete()
        {
            CStateSettingValue<T>._Instance = null;
        }

        /// <summary>
        /// Process action setting value.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;
            CActionSetValue<T> l_ActionSetValue;
            // The test reads the static instance, so it matches only after Create has run for this
            // T; before that, every branch fails and NotSupportedException is thrown.
            if ( CStateSettingValue<T>._Instance is CStateSettingValue<Int32>) 
            {
                l_ActionSetValue = (CActionSetValue<T>)p_Context.GetAction((uint)EActionIdentifiers.SetIntegerValue);
            } 
            else if ( CStateSettingValue<T>._Instance is CStateSettingValue<Double>) 
            {
                l_ActionSetValue = (CActionSetValue<T>)p_Context.GetAction((uint)EActionIdentifiers.SetDoubleValue);
            } 
            else if ( CStateSettingValue<T>._Instance is CStateSettingValue<String>) 
            {
                l_ActionSetValue = (CActionSetValue<T>)p_Context.GetAction((uint)EActionIdentifiers.SetStringValue);
            } 
            else 
            {
                // Any T other than Int32, Double or String ends up here.
                throw new System.NotSupportedException("invalid data type");
            }            

            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetValue.GetServerSyncObj();
            CCommandSetValue<T> l_CommandSetValue = (CCommandSetValue<T>)p_Context.GetCurrentCommandContext();

            // Any result other than ActionsDone leaves Do without releasing the action or changing
            // state.
            if (p_Context.WaitOnActionDone(l_SyncObj) == EInterruptReason.ActionsDone)
            {
                CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                l_CommandSetValue.AssembleResult(l_Response);
                l_ActionSetValue.Done();
                
                if (l_Response.IsError == false)
                {
                    EDataIdentifier l_DataID = l_ActionSetValue.DataID;
                    switch (l_DataID)
                    {
                        case EDataIdentifier.TiltSensitivityMode:
                            // Casting through object is what allows a type parameter to be
                            // converted to the enum; the unboxing throws InvalidCastException
                            // unless the boxed value is the enum or its underlying type.
                            l_SensorImplementation.UpdateTiltSensitivityMode((ETiltSensorMode)(object)l_ActionSetValue.Value);
                            break;
                        default:
                            // Nothing to do here.
                            break;
                    }
                }
                else
                {
                    l_SensorImplementation.Logger.Warn(String.Format("set value {0} failed with error @E{1:0000}", l_ActionSetValue.DataID.ToString(), l_Response.ErrorCode));
                }
                p_Context.ChangeState(CStateReady.Instance);
            }
        }
    }
} /* NameSpace */
