/*
 * Moves the sensor to absolute angles as an undoable command, on both axes or on one. Each
 * constructor reads the current horizontal and vertical angles, so Undo returns to where the
 * sensor was when the command was created, not when Do ran. Do and Undo both switch the laser off,
 * move through MoveAbsolute, and then switch the laser to point mode.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.Viewfinder
{
    internal class CUndoableMoveAbsolute : CUndoableCommand
    {
        #region Fields

        private readonly ISensor        _Sensor;
        private readonly EPositionAxis  _Axis;
        private readonly double         _Hz;
        private readonly double         _V;
        private readonly double         _OldHz;
        private readonly double         _OldV;

        #endregion

        #region Construction

        /// <summary>
        /// Construction for hz and v at the same time
        /// </summary>
        public CUndoableMoveAbsolute (ISensor p_Sensor, double p_Hz, double p_V)
            : base(true)
        {
            _Sensor = p_Sensor;
            // With both axes, Do sends p_Hz and p_V together in one call.
            _Axis = EPositionAxis.Both;
            _OldHz = p_Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
            _OldV = p_Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle;
            _Hz = p_Hz;
            _V = p_V;
        }

        /// <summary>
        /// Construction for hz or v
        /// </summary>
        public CUndoableMoveAbsolute (ISensor p_Sensor, EPositionAxis p_Axis, double p_Angle)
            : base(true)
        {
            _Sensor = p_Sensor;
            _Axis = p_Axis;
            _OldHz = p_Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
            _OldV = p_Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle;

            // Only the chosen axis gets a target; the other target stays 0, and MoveAbsolute never
            // sends it. Any other axis value sets no target.
            if (_Axis == EPositionAxis.Horizontal)
            {
                _Hz = p_Angle;
            }
            else if (_Axis == EPositionAxis.Vertical)
            {
                _V = p_Angle;
            }
        }
        #endregion

        #region CUndoableCommand Implementation

        public override void Do ()
        {
            // The laser calls sit outside the try in MoveAbsolute, so their exceptions reach the
            // caller, while a failed move still lets the laser be switched back on.
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveAbsolute(_Axis, _Hz, _V);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        public override void Undo ()
        {
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveAbsolute(_Axis, _OldHz, _OldV);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        /// <summary>
        /// Picks the PositionAbsolute overload by axis, and sends nothing for any other axis value.
        /// An error response goes to HandleSensorError and an exception to LogSensorError; neither
        /// is rethrown.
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
        #endregion
    }
}
