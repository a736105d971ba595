/*
 * Turns joystick input into continuous motion of the sensor's horizontal and vertical axes.
 * AdjustSpeed converts a direction angle and a speed step into a speed and a direction for each
 * axis. SetAxisParameter then queues an accelerate or stop work item, only for an axis whose
 * values changed, and records the new values at once. The queued items run AccelerateAxis and
 * StopAxis, which call the sensor and log failures. A value of -1 in _SpeedHz, _SpeedV and
 * _SpeedIndex means a stopped axis or no input. Activate must succeed on a ready sensor before
 * AdjustSpeed acts, and Stop deactivates and returns everything to the stopped state.
 */
using System;
using log4net;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.Viewfinder
{
    public class CJoystickController
    {
        #region Fields

        private bool                        _IsActive;

        /// <summary>
        /// Together with _SpeedRange and _SpeedIndexCount, maps a speed step linearly onto the
        /// range from minimum to maximum speed.
        /// </summary>
        private int                         _MinSpeed;
        private int                         _SpeedRange;
        /// <summary>
        /// Held as a double so the step division in AdjustSpeed is not an integer division.
        /// </summary>
        private double                      _SpeedIndexCount;

        /// <summary>
        /// -1 means no speed step is set; with _Direction it lets AdjustSpeed skip repeated
        /// identical input.
        /// </summary>
        private int                         _SpeedIndex;
        private double                      _Direction;
        /// <summary>
        /// Last speed sent to each axis; -1 means the axis was told to stop or has not been moved.
        /// </summary>
        private int                         _SpeedHz;
        private int                         _SpeedV;

        private EPositionDirection          _DirHz;
        private EPositionDirection          _DirV;

        private ISensor                     _Sensor;

        private readonly IWorkItemQueue     _WorkItemQueue;
        private readonly ILog               _Logger;

        #endregion

        #region Properties

        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        /// <summary>
        /// True when either axis has a speed of 0 or more; both start at -1, and Stop sets them
        /// back to -1.
        /// </summary>
        public bool IsMoving
        {
            get { return (_SpeedHz >= 0) || (_SpeedV >= 0); }
        }

        public int SpeedIndex
        {
            get { return _SpeedIndex; }
        }

        public double Direction
        {
            get { return _Direction; }
        }

        public ISensor Sensor
        {
            get { return _Sensor; }
            set { _Sensor = value; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Construction
        /// </summary>
        public CJoystickController (int p_MinSpeed, int p_MaxSpeed, int p_SpeedIndexCount, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
        {
            _MinSpeed = p_MinSpeed;
            _SpeedRange = p_MaxSpeed - p_MinSpeed;
            _SpeedIndexCount = p_SpeedIndexCount;
            _WorkItemQueue = p_WorkItemQueue;
            _Logger = p_Logger;

            _IsActive = false;

            _SpeedIndex = -1;
            _SpeedHz = -1;
            _SpeedV = -1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Activates the joystick
        /// </summary>
        public void Activate ()
        {
            // Sensor must be assigned first. Activation happens only when the sensor reports
            // Ready, and both axes are then stopped directly on the calling thread rather than
            // through the queue.
            if (_Sensor.SensorData.State == ESensorState.Ready)
            {
                _IsActive = true;
                StopAxis(EPositionAxis.Both);
            }
        }

        /// <summary>
        /// If this instance is active, changes direction and speed of the current movement.
        /// </summary>
        /// <param name="p_Direction">movement of the joystick in radian</param>
        /// <param name="p_SpeedIndex">a number between 0 and the number of speeds - 1</param>
        /// <param name="p_Face">face of the telescope</param>
        /// <returns>true if successful</returns>
        public bool AdjustSpeed (double p_Direction, int p_SpeedIndex, EPositionFace p_Face)
        {
            // Returns false without doing anything when inactive, or when both the speed step and
            // the direction equal the last applied values.
            if (!_IsActive || (p_SpeedIndex == _SpeedIndex && p_Direction == _Direction))
            {
                return false;
            }

            double _SinAngle = Math.Sin(p_Direction);
            double _CosAngle = Math.Cos(p_Direction);

            int _NewSpeedHz = -1;
            int _NewSpeedV = -1;

            // A step of -1 leaves both speeds at -1, so both axes are stopped.
            if (p_SpeedIndex > -1)
            {
                // Example: min 10, max 100 and 10 steps give a range of 90; step 3 yields 10 + 270
                // / 9 = 40, and step 9 yields the maximum of 100.
                double _Speed = _MinSpeed + (p_SpeedIndex * _SpeedRange) / (_SpeedIndexCount - 1);

                // A component below 0.00001 in size counts as zero, so that axis keeps -1 and
                // stops; at direction 0 only the horizontal axis moves. At PI/4 with speed 40,
                // each axis gets (int)(40 * 0.7071) = 28.
                if (Math.Abs(_CosAngle) > 0.00001)
                {
                    _NewSpeedHz = Math.Abs(((int)(_CosAngle * _Speed)));
                }
                if (Math.Abs(_SinAngle) > 0.00001)
                {
                    _NewSpeedV = Math.Abs(((int)(_SinAngle * _Speed)));
                }
            }

            // Directions strictly between -PI/2 and PI/2 move the horizontal axis positive; every
            // other direction moves it negative.
            EPositionDirection _NewDirHz = (p_Direction > -Math.PI/2 && p_Direction < Math.PI/2) ?
                                            EPositionDirection.Positive : EPositionDirection.Negative;

            // A positive angle maps to positive on face One and to negative on the other face;
            // zero and negative angles map the other way round.
            EPositionDirection _NewDirV = EPositionDirection.Positive;
            if (p_Direction > 0)
            {
                _NewDirV = (p_Face == EPositionFace.One) ?
                            EPositionDirection.Positive : EPositionDirection.Negative;
            }
            else
            {
                _NewDirV = (p_Face == EPositionFace.One) ?
                            EPositionDirection.Negative : EPositionDirection.Positive;
            }

            // While a work item is running, nothing is sent and the stored step and direction stay
            // unchanged, so the same input is not skipped later and is tried again.
            if (!_WorkItemQueue.IsWorkItemRunning)
            {
                SetAxisParameter(EPositionAxis.Horizontal, _NewSpeedHz, _NewDirHz);
                SetAxisParameter(EPositionAxis.Vertical, _NewSpeedV, _NewDirV);

                _SpeedIndex = p_SpeedIndex;
                _Direction = p_Direction;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the movement of the telescope and 
        /// deactivates the joystick
        /// </summary>
        public void Stop ()
        {
            // Fields are reset before the stop is queued, so IsMoving and IsActive change at once
            // even though the axes stop later on the queue.
            _SpeedIndex = -1;
            _SpeedHz = -1;
            _SpeedV = -1;
            _IsActive = false;

            _WorkItemQueue.QueueWorkItem("StopAxis", StopAxis, EPositionAxis.Both);
        }

        /// <summary>
        /// Compares against the values last recorded for the axis, so unchanged input queues
        /// nothing. The new values are recorded when the item is queued, not when the sensor
        /// confirms.
        /// </summary>
        private void SetAxisParameter (EPositionAxis p_Axis, int p_Speed, EPositionDirection p_Direction)
        {
            int _OldAxisSpeed = (p_Axis == EPositionAxis.Horizontal) ? _SpeedHz : _SpeedV;
            EPositionDirection _OldAxisDirection = (p_Axis == EPositionAxis.Horizontal) ? _DirHz : _DirV;

            if (p_Speed != _OldAxisSpeed || p_Direction != _OldAxisDirection)
            {
                // -1 means stop; any other speed is sent as an acceleration together with the
                // direction.
                if (p_Speed == -1)
                {
                    _WorkItemQueue.QueueWorkItem("StopAxis", StopAxis, p_Axis);
                }
                else
                {
                    _WorkItemQueue.QueueWorkItem("AccelerateAxis", AccelerateAxis, new object[] { p_Axis, p_Direction, p_Speed });
                }
                if (p_Axis == EPositionAxis.Horizontal)
                {
                    _DirHz = p_Direction;
                    _SpeedHz = p_Speed;
                }
                else
                {
                    _DirV = p_Direction;
                    _SpeedV = p_Speed;
                }
            }
        }

        private void AccelerateAxis (object p_State)
        {
            // Unpacks the array built in SetAxisParameter in its fixed order: axis, direction,
            // speed.
            object[]        _Parameter = (object[])p_State;
            EPositionAxis   _Axis = (EPositionAxis)_Parameter[0];
            EPositionDirection _Direction = (EPositionDirection)_Parameter[1];
            int _Speed = (int)_Parameter[2];

            try
            {
                SyncObject<IResponse> _SyncResult = _Sensor.PositionAccelerate(_Axis, _Speed, _Direction);
                IResponse _Response = _SyncResult.Synchronize();

                // An error response other than VOutOfRange stops and deactivates the joystick,
                // while VOutOfRange leaves movement running. Exceptions are only logged and leave
                // the current state as it is.
                if (_Response.IsError && _Response.ErrorCode != ESensorError.VOutOfRange)
                {
                    Stop();
                }
            }
            catch (ExceptionCore e)
            {
                _Logger.Error("Joystick: position go: " + e.GetInternalInfo(), e);
            }
            catch (Exception e)
            {
                _Logger.Error("Joystick: position go", e);
            }
        }

        /// <summary>
        /// Waits for the sensor stop to complete; failures are logged and not rethrown, so the
        /// queue keeps running.
        /// </summary>
        private void StopAxis (object p_Axis)
        {  
            EPositionAxis _Axis = (EPositionAxis)p_Axis;
            try
            {
                _Sensor.PositionStop(_Axis).Synchronize();
            }
            catch (ExceptionCore e)
            {
                _Logger.Error("Joystick: position stop: " + e.GetInternalInfo(), e);
            }
            catch (Exception e)
            {
                _Logger.Error("Joystick: position stop", e);
            }
        }

        #endregion
    }
}
