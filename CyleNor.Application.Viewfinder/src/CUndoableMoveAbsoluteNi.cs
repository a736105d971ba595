/*
 * Moves the sensor to target angles through PositionAbsoluteNi as an undoable command, on both
 * axes or on one. Do sends the targets with PositionAbsoluteNi. Undo goes back with plain
 * PositionAbsolute to the angles read from AxisData when the command was constructed, so the two
 * directions use different sensor calls. Both switch the laser off for the move and set point mode
 * afterwards. The laser calls are outside the try blocks, so their exceptions reach the caller.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;

namespace CyleNor.Application.Viewfinder
{
    internal class CUndoableMoveAbsoluteNi : CUndoableCommand
    {
        #region Fields

        private readonly ISensor        _Sensor;
        private readonly EPositionAxis  _Axis;
        private readonly double         _NiHz;
        private readonly double         _NiV;
        private readonly double         _OldHz;
        private readonly double         _OldV;

        #endregion

        #region Construction

        public CUndoableMoveAbsoluteNi (ISensor p_Sensor, double p_NiHz, double p_NiV)
            : base(true)
        {
            _Sensor = p_Sensor;
            // With both axes, the two targets are sent in a single PositionAbsoluteNi call.
            _Axis = EPositionAxis.Both;
            _OldHz = p_Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
            _OldV = p_Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle;
            _NiHz = p_NiHz;
            _NiV = p_NiV;
        }

        /// <summary>
        /// Accepts a CSensorInterface and stores it as ISensor; otherwise it matches the
        /// single-axis case, where only the chosen axis gets a target and the other stays 0, unused
        /// by the move.
        /// </summary>
        public CUndoableMoveAbsoluteNi (CSensorInterface p_Sensor, EPositionAxis p_Axis, double p_NiAngle)
            : base(true)
        {
            _Sensor = p_Sensor;
            _Axis = p_Axis;
            _OldHz = p_Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
            _OldV = p_Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle;

            if (_Axis == EPositionAxis.Horizontal)
            {
                _NiHz = p_NiAngle;
            }
            else if (_Axis == EPositionAxis.Vertical)
            {
                _NiV = p_NiAngle;
            }
        }
        #endregion

        #region CUndoableCommand Implementation

        public override void Do ()
        {
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveAbsoluteNi(_Axis, _NiHz, _NiV);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        public override void Undo ()
        {
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveAbsolute(_Axis, _OldHz, _OldV);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        /// <summary>
        /// Same steps as MoveAbsoluteNi except that it calls PositionAbsolute; Undo uses it to
        /// restore the captured angles.
        /// </summary>
        private void MoveAbsolute (EPositionAxis p_Axis, double p_Hz, double p_V)
        {
            try
            {
                SyncObject<IResponse> _SyncResult = null;
                
                if (p_Axis == EPositionAxis.Both)
                {
                    _SyncResult = _Sensor.PositionAbsolute(p_Hz, p_V);
                }
                else if (p_Axis == EPositionAxis.Horizontal)
                {
                    _SyncResult = _Sensor.PositionAbsolute(p_Axis, p_Hz);
                }
                else if (p_Axis == EPositionAxis.Vertical)
                {
                    _SyncResult = _Sensor.PositionAbsolute(p_Axis, p_V);
                }

                if (_SyncResult != null)
                {
                    IResponse _Response = _SyncResult.Synchronize();
                    if (_Response.IsError)
                    {
                        CCommonSensorCommands.HandleSensorError("UndoableMoveAbsolute", _Response, Logger);
                    }
                }
            }
            catch (Exception e)
            {
                CCommonSensorCommands.LogSensorError("UndoableMoveAbsolute", e, Logger);
            }
        }

        /// <summary>
        /// Chooses the PositionAbsoluteNi overload by axis, and an axis other than Both, Horizontal
        /// or Vertical sends nothing. Error responses and exceptions are handled under the same tag
        /// as MoveAbsolute and are not rethrown.
        /// </summary>
        private void MoveAbsoluteNi (EPositionAxis p_Axis, double p_NiHz, double p_NiV)
        {
            try
            {
                SyncObject<IResponse> _SyncResult = null;

                if (p_Axis == EPositionAxis.Both)
                {
                    _SyncResult = _Sensor.PositionAbsoluteNi(p_NiHz, p_NiV);
                }
                else if (p_Axis == EPositionAxis.Horizontal)
                {
                    _SyncResult = _Sensor.PositionAbsoluteNi(p_Axis, p_NiHz);
                }
                else if (p_Axis == EPositionAxis.Vertical)
                {
                    _SyncResult = _Sensor.PositionAbsoluteNi(p_Axis, p_NiV);
                }

                if (_SyncResult != null)
                {
                    IResponse _Response = _SyncResult.Synchronize();
                    if (_Response.IsError)
                    {
                        CCommonSensorCommands.HandleSensorError("UndoableMoveAbsolute", _Response, Logger);
                    }
                }
            }
            catch (Exception e)
            {
                CCommonSensorCommands.LogSensorError("UndoableMoveAbsolute", e, Logger);
            }
        }
        #endregion
    }
}
