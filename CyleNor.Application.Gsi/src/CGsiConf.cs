/*
 * Answers GSI configuration queries by reading one current setting or sensor state and mapping it
 * to a small integer code. That code is returned together with the originating command in a
 * CGsiResponseConf. The data comes from the parent controller and its sensor data, from the user
 * settings singleton, or from a dispatcher query. No query keeps state between calls. A setting
 * with no mapped code raises NotSupportedException instead of producing a response.
 */
using System.Resources;
using System;
using CyleNor.Application.Disto;
using CyleNor.Application.Common;
using CyleNor.Gsi.CommandInterface;
using CyleNor.GeoModel.Common;
using CyleNor.Targeting.PointFinder;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Tools;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;

namespace CyleNor.Application.Gsi
{
    internal class CGsiConf
    {
        /// <summary>
        /// The owning controller. It supplies the sensor, recording mode and last-measurement flag,
        /// and is the sender of the dispatcher message. Every query dereferences it, so it must be
        /// non-null.
        /// </summary>
        private CGsiController _Parent;

        #region Constructor
        public CGsiConf(CGsiController p_Parent)
        {
            _Parent = p_Parent;
        }
        #endregion

        public CGsiResponse LaserpointerAndViewfinder(CGsiCommand p_Command)
        {
            // only active viewfinder control are supported.
            CDispatcherMessage _m = new CMessageGetCurrentApplication(_Parent);
            // The request is sent asynchronously, but Synchronize on the next line blocks this
            // thread until the dispatcher delivers a result. The cast that follows assumes the
            // result is a CMessageResultText and would throw InvalidCastException for any other
            // result type.
            SyncObject<CMessageResult> _sync = CDispatcher.Instance.SendMessageAsync(_m);
            _sync.Synchronize();
            CMessageResultText _r = (CMessageResultText)_sync.Result;
            string _s = _r.Text;
            // Any application text other than the exact, case-sensitive VIEWFINDER string reports
            // 0, including null.
            int _status = 0;
            if (_s == "VIEWFINDER")
            {
                _status = 1;
            }
            return new CGsiResponseConf(_status, p_Command);
        }

        public CGsiResponse AngleUnit(CGsiCommand p_Command)
        {
            int _unit;
            EUnitAngle _angleUnit = CConfiguration.Instance.UserSettings.UnitAngle;
            // Gradian maps to 2, BACON to 1 and DMS to 0. Any other unit throws rather than
            // answering with a guessed code.
            switch (_angleUnit)
            {
                case EUnitAngle.GRADIAN:
                    _unit = 2;
                    break;
                case EUnitAngle.BACON:
                    _unit = 1;
                    break;
                case EUnitAngle.DMS:
                    _unit = 0;
                    break;
                default:
                    throw new NotSupportedException(string.Format("angle unit {0} not supported", Enum.GetName(typeof(EUnitAngle), _angleUnit)));
            }
            return new CGsiResponseConf(_unit, p_Command);
        }

        internal CGsiResponse DistanceUnit(CGsiCommand p_Command)
        {
            int _unit;
            EUnitDistance _distUnit = CConfiguration.Instance.UserSettings.UnitDistance;
            // Several user units share one code. Feet-and-inches and foot both report 7, while
            // millimeter, centimeter and inch all report 0. The reply therefore cannot tell a
            // client which of those user settings is active.
            switch (_distUnit)
            {
                case EUnitDistance.FeetIn:
                case EUnitDistance.Foot:
                    _unit = 7; // feet
                    break;
                case EUnitDistance.Meter:
                    _unit = 1; // meter
                    break;
                case EUnitDistance.Millimeter:
                case EUnitDistance.Centimeter:
                case EUnitDistance.Inch:
                    _unit = 0; // mm
                    break;
                default:
                    throw new NotSupportedException(string.Format("distance unit {0} not supported", Enum.GetName(typeof(EUnitDistance), _distUnit)));
            }
            return new CGsiResponseConf(_unit, p_Command);
        }
        
        internal CGsiResponse DataRecordingDevice(CGsiCommand p_Command)
        {
            int _unit;
            EDataRecordingMode _device = _Parent.RecordingMode;
            // External recording reports 1 and internal reports 0. Any further mode throws.
            switch (_device)
            {
                case EDataRecordingMode.External:
                    _unit = 1;
                    break;
                case EDataRecordingMode.Internal:
                    _unit = 0;
                    break;
                default:
                    throw new NotSupportedException(string.Format("data recording device {0} not supported", Enum.GetName(typeof(EDataRecordingMode), _device)));
            }
            return new CGsiResponseConf(_unit, p_Command);
        }
        internal CGsiResponse SensorBatteryLevel(CGsiCommand p_Command)
        {
            CSensorBatteryState _state = _Parent.Sensor.SensorData.BatteryState;
            //State-of-charge data provided by SpView:
            //6 => 100 %
            //5 =>  80 %
            //4 =>  55 %
            //3 =>  30 %
            //2 =>  10 %
            //1 =>   2 %
            int _val = (_state.ChargingLevel * 10) / 6;
            // Integer division maps the 1 to 6 charge level onto 1 to 10. Level 6 gives 60 / 6 =
            // 10, level 4 gives 40 / 6 = 6, and level 1 gives 10 / 6 = 1.
            return new CGsiResponseConf(_val, p_Command);
        }

        internal CGsiResponse ValidityOfMeasuredDistance(CGsiCommand p_Command)
        {
            // Reflects only the controller's flag for the most recent measurement, not a fresh
            // measurement.
            int _val = _Parent.LastMeasurementOk ? 1 : 0;
            return new CGsiResponseConf(_val, p_Command);
        }

        internal CGsiResponse DetectCurrentFace(CGsiCommand p_Command)
        {
            // Possible Values: face I == 0; face II == 1;
            int _val = (_Parent.Sensor.SensorData.Face == EPositionFace.One) ? 0 : 1;
            // Every face value other than One reports 1.
            return new CGsiResponseConf(_val, p_Command);
        }

        internal CGsiResponse Compensator(CGsiCommand p_Command)
        {
            // Possible Values: ‘0‘ = switched off, ‘1‘ = 1 axis compensator, ‘2‘ = 2 axis compensator
            int _0to2;
            // Any level mode other than Enabled reports 0. When enabled, Sensitive tilt mode
            // reports 1 and every other sensitivity reports 2.
            if (_Parent.Sensor.SensorData.LevelMode == ELevelMode.Enabled)
            {
                if (_Parent.Sensor.SensorData.LevelSensitivity == ETiltSensorMode.Sensitive)
                {
                    _0to2 = 1;
                }
                else
                {
                    _0to2 = 2;
                }
            }
            else
            {
                _0to2 = 0;
            }
            return new CGsiResponseConf(_0to2, p_Command);
        }
        internal CGsiResponse CompensatorState(CGsiCommand p_Command)
        {
            int _val;
            // Value Possible Values: ‘0‘ = compensator off, ‘1‘ = inside tilt-range, ‘2‘ = no valid measurement, ‘3‘ = outside tilt-range, 

            if (_Parent.Sensor.SensorData.LevelMode == ELevelMode.Disabled)
            {
                _val = 0;
            }
            else if (_Parent.Sensor.SensorData.IsSet(ESystemWarning.OffLevel))
            {
                // The off-level warning is tested before the inclination plane state, so it wins
                // whenever level mode is not Disabled.
                _val = 2;
            }
            else
            {
                // Identical reports 1 and Changed reports 3. Any other plane state falls to the
                // default and reports 4.
                switch (_Parent.Sensor.SensorData.InclinationPlaneState)
                {
                    case  EInclinationPlaneState.Identical:
                        _val = 1;
                        break;
                    case  EInclinationPlaneState.Changed:
                        _val = 3;
                        break;
                    default:
                        _val = 4;
                        break;
                }
            }
            return new CGsiResponseConf(_val, p_Command);
        }
    }
}
