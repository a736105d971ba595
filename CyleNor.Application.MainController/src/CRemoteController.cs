/*
 * Turns remote-control key events into sensor actions: switching the laser, passing the key to the
 * current application controller, queuing a distance measurement, or moving the motor. A movement
 * key released within _MaxTipTime is a tap and makes one step move. A held key starts a
 * per-direction one-shot timer that fires after 500 ms and then every 1000 ms, each time sending
 * an acceleration command with the next speed from _FixedSpeeds. Releasing or re-pressing a key
 * whose acceleration was sent stops the motion, and Reset then clears all timers, flags and speed
 * indexes. Per-direction state lives in five-slot arrays indexed by the integer value of
 * ESensorMovementDirection, and _KeyLock keeps key flags and timer changes in step with the timer
 * callbacks.
 */
using System;
using System.Threading;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.MainController
{
    public class CRemoteController
    {
        /// <summary>
        /// Presses shorter than this many milliseconds are taps; it is also the delay before the
        /// first acceleration.
        /// </summary>
        private const int _MaxTipTime = 500;
        private const int _AccelerationInterval = 1000;
        /// <summary>
        /// Speeds used in order for the first to sixth acceleration of a held key, e.g. holding Up
        /// for 2.7 s sends 2, 3 and 20 at 0.5, 1.5 and 2.5 s.
        /// </summary>
        private readonly int[] _FixedSpeeds = { 2, 3, 20, 21, 30, 60 };

        private readonly CMainController _Parent;

        private readonly DateTime[] _StartPressTimes;
        private readonly Timer[] _KeyPressTimers;
        /// <summary>
        /// True for a direction once it has sent an acceleration command; cleared only by Reset.
        /// </summary>
        private readonly bool[] _AccellerateSents;
        private readonly int[] _SpeedIndex;
        private readonly Timer _KeyUpPressedTimer;
        private readonly Timer _KeyDownPressedTimer;
        private readonly Timer _KeyLeftPressedTimer;
        private readonly Timer _KeyRightPressedTimer;
        private readonly Timer _LaserTimer;
        private bool _LaserTimerRunning;
        private readonly object _KeyLock = new object();
        /// <summary>
        /// Written and read under _KeyLock, so a timer tick that races with a release sees the key
        /// as released and sends nothing.
        /// </summary>
        private readonly bool[] _KeysHeld;

        /// <summary>
        /// True from the first acceleration in any direction until the next Reset.
        /// </summary>
        internal bool IsMovingContinous
        {
            get { return _AccellerateSents[(int)ESensorMovementDirection.Up] || _AccellerateSents[(int)ESensorMovementDirection.Down] || _AccellerateSents[(int)ESensorMovementDirection.Left] || _AccellerateSents[(int)ESensorMovementDirection.Right]; }
        }

        internal CRemoteController(CMainController p_Parent)
        {
            _Parent = p_Parent;

            _StartPressTimes = new DateTime[5];
            _AccellerateSents = new bool[5];
            _SpeedIndex = new int[5];
            _KeysHeld = new bool[5];

            _KeyUpPressedTimer = new Timer(OnKeyUpPressedTimerElapsed);
            _KeyDownPressedTimer = new Timer(OnKeyDownPressedTimerElapsed);
            _KeyLeftPressedTimer = new Timer(OnKeyLeftPressedTimerElapsed);
            _KeyRightPressedTimer = new Timer(OnKeyRightPresedTimerElapsed);
            _LaserTimer = new Timer(OnLaserTimerElapsed);

            // Slot 0 is empty and the timers sit at indexes 1 to 4, so lookups by (int)direction
            // reach the right timer only if Up, Down, Left and Right have those values.
            _KeyPressTimers = new[] { null, _KeyUpPressedTimer, _KeyDownPressedTimer, _KeyLeftPressedTimer, _KeyRightPressedTimer };
        }

        internal void Reset()
        {
            // Starts at Up's value to skip the empty first slot; Change(-1, -1) disables a timer.
            for (int i = (int)ESensorMovementDirection.Up; i < _KeyPressTimers.Length; i++)
            {
                _KeyPressTimers[i].Change(-1, -1);
            }

            for (int i = 0; i < _AccellerateSents.Length; i++)
            {
                _AccellerateSents[i] = false;
            }

            for (int i = 0; i < _SpeedIndex.Length; i++)
            {
                _SpeedIndex[i] = 0;
            }
        }

        internal bool OnRemoteControlKeyPressed(ISensor p_Sensor, ISensorEvent p_Event)
        {
            CSensorEventRemoteControlKeyPressed l_Event = (CSensorEventRemoteControlKeyPressed)p_Event;
            _Parent.Logger.Info("Remote Key: " + l_Event.Key + " Action: " + l_Event.Action);
            bool l_Processed = false;

            // Keys are ignored while the sensor is not Ready, except during continuous motion so a
            // stop can still get through; a null sensor passes this check.
            if (!IsMovingContinous && p_Sensor != null && p_Sensor.SensorData.State != ESensorState.Ready)
            {
                _Parent.Logger.Info(string.Format("...ignoring remote key. IsMovingContinous={0}, SensorState={1}", IsMovingContinous, p_Sensor.SensorData.State));
                return false;
            }

            // During continuous motion the laser and the app controller are skipped, so the key
            // goes straight to stopping or measuring.
            if (!IsMovingContinous)
            {
                // A key-down that has to switch the laser on is used up by that and goes no
                // further.
                l_Processed = CheckLaser(l_Event.Action);

                if (!l_Processed)
                {
                    IAppController l_CurrentAppController = _Parent.GetCurrentApplicationController();
                    _Parent.Logger.Info(string.Format("...let the current app controller handle the key event {0}", l_CurrentAppController));
                    l_Processed = l_CurrentAppController.ProcessRemoteKey(l_Event);
                }
            }

            if (!l_Processed)
            {
                if (l_Event.Key.IsDist())
                {
                    _Parent.Logger.Info("...process dist key");
                    DistKey(p_Sensor, l_Event);
                }
                else
                {
                    _Parent.Logger.Info("...process movement key");
                    MovementKey(p_Sensor, l_Event);
                }
            }

            // Once past the readiness check the event always reports as handled, whoever processed
            // it.
            return true;
        }

        private void DistKey(ISensor p_Sensor, CSensorEventRemoteControlKeyPressed p_Event)
        {
            // Only key-down triggers a measurement, and the measurement runs through the parent's
            // work item queue.
            if (p_Event.Action == ERemoteControlKeyAction.Down)
            {
                _Parent.WorkItemQueue.QueueWorkItem("Remote control: DIST", _Parent.PerformMeasureDist, null);
            }
        }

        private void MovementKey(ISensor p_Sensor, CSensorEventRemoteControlKeyPressed p_Event)
        {
            if (p_Event.Action == ERemoteControlKeyAction.Down)
            {
                MovementKeyDown(p_Sensor, p_Event);
            }
            else
            {
                MovementKeyUp(p_Sensor, p_Event);
            }
        }

        private void MovementKeyDown(ISensor p_Sensor, CSensorEventRemoteControlKeyPressed p_Event)
        {
            int l_Direction = (int)GetMovementDirection(p_Event.Key);
            _StartPressTimes[l_Direction] = DateTime.UtcNow;

            // Pressing the same direction again during continuous motion stops both axes and
            // resets all state before this press arms its own timer.
            if (_AccellerateSents[l_Direction])
            {
                CCommonSensorCommands.MovementStop(_Parent.Logger, _Parent.Sensor, EPositionAxis.Both);
                Reset();
            }

            lock (_KeyLock)
            {
                _KeysHeld[l_Direction] = true;
                // One-shot: the first acceleration follows only if the key is still held 500 ms
                // later.
                _KeyPressTimers[l_Direction].Change(_MaxTipTime, -1);
            }
        }

        private void MovementKeyUp(ISensor p_Sensor, CSensorEventRemoteControlKeyPressed p_Event)
        {
            int l_Direction = (int)GetMovementDirection(p_Event.Key);
            lock (_KeyLock)
            {
                _KeysHeld[l_Direction] = false;
                _KeyPressTimers[l_Direction].Change(-1, -1);
            }
            // Measured from the matching key-down; e.g. down at 0 ms and up at 300 ms gives 300,
            // which is a tap.
            int l_KeyPressTime = (int)(DateTime.UtcNow - _StartPressTimes[l_Direction]).TotalMilliseconds;

            EPositionFace l_PositionFace = p_Sensor.SensorData.Face;
            EPositionAxis l_Axis;
            EPositionDirection l_PositionDirection;
            ConvertKeyToAxisDirection(p_Event.Key, l_PositionFace, out l_Axis, out l_PositionDirection);

            // After acceleration the release stops only this key's axis, resets all direction
            // state, and lets CheckLaser extend a running laser timer; the action here is not
            // Down, so it cannot switch the laser on.
            if (_AccellerateSents[l_Direction])
            {
                CCommonSensorCommands.MovementStop(_Parent.Logger, _Parent.Sensor, l_Axis);
                Reset();
                CheckLaser(p_Event.Action);
            }
            else if (l_KeyPressTime < _MaxTipTime && !IsMovingContinous)
            {
                // A tap becomes a single step move unless another direction is moving
                // continuously.
                StepMove(l_Axis, l_PositionDirection);
            }
        }

        private void StepMove(EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            // Step size comes from the MotorStepSuper setting and is negated for negative
            // directions.
            double l_NiRotation = CConfiguration.Instance.SystemSettings.MotorStepSuper;
            if (p_Direction == EPositionDirection.Negative)
            {
                l_NiRotation = -l_NiRotation;
            }
            CCommonSensorCommands.MoveRelativeNi(_Parent.Logger, _Parent.Sensor, p_Axis, l_NiRotation, false);
        }

        private void OnKeyPressedTimerElapsed(int p_KeyCode)
        {
            CRemoteControlKey l_Key = new CRemoteControlKey(p_KeyCode);
            int l_Direction = (int)GetMovementDirection(l_Key);

            // Once all six speeds are used the index stays at the end and later ticks send
            // nothing.
            if (_SpeedIndex[l_Direction] < _FixedSpeeds.Length)
            {
                _Parent.Logger.Info("Accellerate " + l_Direction);
                // Post-increment: the first tick uses index 0 (speed 2) and leaves the index at 1.
                int l_Posspeed = _FixedSpeeds[_SpeedIndex[l_Direction]++];

                EPositionAxis l_Axis;
                EPositionDirection l_PositionDirection;
                // Axis and sign depend on the sensor's face as read at tick time.
                ConvertKeyToAxisDirection(l_Key, _Parent.Sensor.SensorData.Face, out l_Axis, out l_PositionDirection);

                _AccellerateSents[l_Direction] = true;
                CCommonSensorCommands.MovementAccellerate(_Parent.Logger, _Parent.Sensor, l_Axis, l_PositionDirection, l_Posspeed, null, false);
            }
        }

        private void OnKeyUpPressedTimerElapsed(object p_State)
        {
            lock (_KeyLock)
            {
                // Skips both the acceleration and the rearming if the key was released before this
                // tick got the lock.
                if (!_KeysHeld[(int)ESensorMovementDirection.Up])
                {
                    return;
                }
                OnKeyPressedTimerElapsed(CRemoteControlKey.Up);
                // Rearmed as one-shot, so ticks continue every _AccelerationInterval only while
                // the key stays held.
                _KeyUpPressedTimer.Change(_AccelerationInterval, -1);
            }
        }

        private void OnKeyDownPressedTimerElapsed(object p_State)
        {
            lock (_KeyLock)
            {
                if (!_KeysHeld[(int)ESensorMovementDirection.Down])
                {
                    return;
                }
                OnKeyPressedTimerElapsed(CRemoteControlKey.Down);
                _KeyDownPressedTimer.Change(_AccelerationInterval, -1);
            }
        }

        private void OnKeyLeftPressedTimerElapsed(object p_State)
        {
            lock (_KeyLock)
            {
                if (!_KeysHeld[(int)ESensorMovementDirection.Left])
                {
                    return;
                }
                OnKeyPressedTimerElapsed(CRemoteControlKey.Left);
                _KeyLeftPressedTimer.Change(_AccelerationInterval, -1);
            }
        }

        private void OnKeyRightPresedTimerElapsed(object p_State)
        {
            lock (_KeyLock)
            {
                if (!_KeysHeld[(int)ESensorMovementDirection.Right])
                {
                    return;
                }
                OnKeyPressedTimerElapsed(CRemoteControlKey.Right);
                _KeyRightPressedTimer.Change(_AccelerationInterval, -1);
            }
        }

        private static void ConvertKeyToAxisDirection(CRemoteControlKey p_Key, EPositionFace p_Face, out EPositionAxis p_Axis, out EPositionDirection p_Direction)
        {
            ESensorMovementDirection l_Direction = GetMovementDirection(p_Key);
            p_Axis = default(EPositionAxis);
            p_Direction = default(EPositionDirection);
            // ConvertMovementDirection does the actual mapping of direction and face to axis and
            // sign.
            CCommonSensorCommands.ConvertMovementDirection(l_Direction, p_Face, out p_Axis, out p_Direction);
        }

        private static ESensorMovementDirection GetMovementDirection(CRemoteControlKey p_Key)
        {
            // Keys matching none of the four checks fall back to Right.
            ESensorMovementDirection l_Direction = ESensorMovementDirection.Right;
            if (p_Key.IsUp())
            {
                l_Direction = ESensorMovementDirection.Up;
            }
            else if (p_Key.IsDown())
            {
                l_Direction = ESensorMovementDirection.Down;
            }
            else if (p_Key.IsLeft())
            {
                l_Direction = ESensorMovementDirection.Left;
            }
            else if (p_Key.IsRight())
            {
                l_Direction = ESensorMovementDirection.Right;
            }
            return l_Direction;
        }

        private bool CheckLaser(ERemoteControlKeyAction p_Action)
        {
            bool l_Processed = false;
            ELaserMode l_LaserMode = _Parent.Sensor.SensorData.LaserMode;

            // Only a key-down switches the laser to continuous, and only if it is not continuous
            // already.
            if (p_Action == ERemoteControlKeyAction.Down && l_LaserMode != ELaserMode.Continuous)
            {
                CCommonSensorCommands.SetLaserMode(_Parent.Logger, _Parent.Sensor, ELaserMode.Continuous);
                l_Processed = true;
            }

            // Any key reaching here while the laser timer runs restarts the 10 s countdown.
            if (l_Processed || _LaserTimerRunning)
            {
                SetLaserTimer();
            }

            return l_Processed;
        }

        private void SetLaserTimer()
        {
            // One-shot 10 s; the flag marks a countdown whose elapse has not yet switched the
            // laser back.
            _LaserTimer.Change(10000, -1);
            _LaserTimerRunning = true;
        }

        private void OnLaserTimerElapsed(object p_State)
        {
            // In the VIEWFINDER application or during continuous motion the laser is left alone
            // and the flag stays set, so the next key restarts the countdown.
            if (_Parent.CurrentApplication.ApplicationID != "VIEWFINDER" && !IsMovingContinous)
            {
                // A blinking laser keeps its mode; any other mode returns to point.
                if (_Parent.Sensor.SensorData.LaserMode != ELaserMode.Blink)
                {
                    CCommonSensorCommands.SetLaserMode(_Parent.Logger, _Parent.Sensor, ELaserMode.Point);
                }
                _LaserTimerRunning = false;
            }
        }
    }
}
