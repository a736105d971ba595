/*
 * Changes the sensor face as an undoable command marked to run asynchronously; a second face
 * change brings back the first, so Undo simply repeats Do.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.Viewfinder
{
    internal class CUndoableChangeFace : CUndoableCommand
    {
        #region Fields

        private readonly ISensor    _Sensor;

        #endregion

        #region Construction

        public CUndoableChangeFace (ISensor p_Sensor)
            : base(true)
        {
            _Sensor = p_Sensor;
        }
        #endregion

        #region CUndoableCommand Implementation

        public override void Do ()
        {
            try
            {
                // Waits for the change to finish; any exception is shown through ShowErrorMessage
                // and not rethrown.
                _Sensor.ChangeFace().Synchronize();
            }
            catch (Exception e)
            {
                CCommonSensorCommands.ShowErrorMessage("UndoableChangeFace", e, Logger);
            }
        }

        public override void Undo ()
        {
            Do();
        }
        #endregion
    }
}
