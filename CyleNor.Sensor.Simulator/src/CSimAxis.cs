/*
 * Simulates the rotation of one sensor axis. A System.Threading.Timer fires every PeriodMs
 * milliseconds, and each tick moves this axis's angle in the shared simulated sensor data by the
 * angular velocity times the period. The velocity percentage becomes an angular velocity in the
 * constructor and in ChangeVelocity. That value and the Timer reference are guarded by lock(this).
 * Each tick casts the stored context to CSimSensorImplementation and its interface to
 * CSimSensorInterface.
 */
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    public class CSimAxis
    {
        private readonly EPositionAxis _axis;
        private readonly StateMachineContext _context;
        /// <summary>
        /// Angular velocity per second; ChangeVelocity writes it and GetAngle reads it, both under
        /// lock(this), so a change takes effect on the next tick.
        /// </summary>
        private double _omega;

        /// <summary>
        /// Null until Start runs and again after Stop.
        /// </summary>
        public Timer Timer;
        private readonly int _periodMs;

        public int PeriodMs
        {
            get { return _periodMs; }
        }

        public double PeriodSec
        {
            get { return _periodMs / 1000.0; }
        }

        public CSimAxis(StateMachineContext context, EPositionAxis axis, int velocity, int periodMs)
        {
            _context = context;
            _axis = axis;
            _periodMs = periodMs;
            _omega = GetAngleVelocity(velocity);
        }

        public void ChangeVelocity(int velocity)
        {
            lock (this)
            {
                _omega = GetAngleVelocity(velocity);
            }
        }

        public void Start()
        {
            lock (this)
            {
                var tcb = new TimerCallback(OnTimerElapsed);
                int periodMs = this.PeriodMs;
                Timer = new Timer(tcb, null, periodMs, periodMs);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                Timer.Change(Timeout.Infinite, Timeout.Infinite);
                Timer.Dispose();
                Timer = null;
            }
        }

        private void OnTimerElapsed(object state)
        {
            double angle = GetAngle();

            CSimSensorImplementation sensorImplementation = (CSimSensorImplementation)_context;
            CSimSensorInterface sensorInterface = (CSimSensorInterface)sensorImplementation.GetInterface();


            // Any direction other than Positive or Negative leaves the angle unchanged for this
            // tick.
            if (sensorInterface.SensorData.AxisData(_axis).Direction == EPositionDirection.Positive)
            {
                sensorInterface.AccessibleSensorData.AccessibleAxisData(_axis).Angle += angle;
            }
            else
            {
                if (sensorInterface.SensorData.AxisData(_axis).Direction == EPositionDirection.Negative)
                {
                    sensorInterface.AccessibleSensorData.AccessibleAxisData(_axis).Angle -= angle;
                }
            }
        }

        /// <summary>
        ///   The velocity is given in 0 .. 100 % for Horizontal and Vertical to Sim.
        /// </summary>
        /// <param name="velocity"> </param>
        /// <returns> <see cref="System.Double" /> </returns>
        private double GetAngleVelocity(int velocity)
        {
            // Full speed is 2π/10 per second, one turn in 10 s. For example, velocity 50 gives
            // 2π/10 · 0.5 ≈ 0.314, and with a 100 ms period GetAngle then returns about 0.0314 per
            // tick.
            return 2.0 * System.Math.PI / 10 * velocity / 100.0;
        }

        private double GetAngle()
        {
            double periodSec = this.PeriodSec;
            double angle;

            // The period is read outside the lock because it is readonly; only _omega needs the
            // lock.
            lock (this)
            {
                angle = _omega*periodSec;
            }

            return angle;
        }
    }
}
