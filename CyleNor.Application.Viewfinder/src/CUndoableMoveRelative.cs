/*
 * Turns the sensor by a relative angle on one axis as an undoable command. Undo turns by the
 * negated angle, so an angle of 0.5 sends 0.5 on Do and -0.5 on Undo. The laser is off during each
 * move and set to point mode afterwards.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.Viewfinder
{
    internal class CUndoableMoveRelative : CUndoableCommand
    {
        #region Fields

        private readonly ISensor _Sensor;
        private readonly EPositionAxis _Axis;
        private readonly double _Angle;

        #endregion

        #region Construction

        public CUndoableMoveRelative(ISensor p_Sensor, EPositionAxis p_Axis, double p_Angle)
            : base(true)
        {
            _Sensor = p_Sensor;
            _Axis = p_Axis;
            _Angle = p_Angle;
        }
        #endregion

        #region CUndoableCommand Implementation

        public override void Do()
        {
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveRelative(_Axis, _Angle);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        public override void Undo()
        {
            _Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
            MoveRelative(_Axis, -_Angle);
            _Sensor.SetLaserMode(ELaserMode.Point).Synchronize();
        }

        /// <summary>
        /// Waits for the move to finish; an exception shows an error message and is not rethrown,
        /// so the laser is still switched back on.
        /// </summary>
        private void MoveRelative(EPositionAxis p_Axis, double p_Angle)
        {
            try
            {
                _Sensor.PositionRelative(p_Axis, p_Angle).Synchronize();
            }
            catch (Exception e)
            {
                CCommonSensorCommands.ShowErrorMessage("UndoableMoveRelative", e, Logger);
            }
        }
        #endregion
    }
}
