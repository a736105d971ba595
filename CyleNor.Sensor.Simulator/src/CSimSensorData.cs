/*
 * Keeps the simulator's sensor state behind the ISensorData interface and raises SensorDataChanged
 * after nearly every change. Both constructors go through the parameterless Reset, which sets
 * defaults: a sphere scene, axis objects with NaN angles, a level mode read from configuration,
 * and cleared error and warning masks. The four-argument constructor then overwrites the state,
 * the network access and the axis angles. Face and SensorDirection are not stored; they are
 * computed from the axis objects on every read. Errors and warnings are ushort bit masks that the
 * Set, Clear and IsSet overloads edit.
 */
using System;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Simulator holder class for sensor data
	/// </summary>
	public class CSimSensorData : ISensorData
	{
		#region event
		/// <summary>
		/// Implementation of a sensor data changed notification
		/// </summary>
		public event SensorDataChangedHandler SensorDataChanged;
		#endregion

		#region fields
		/// <summary>
		/// Replaced with a new CSimSphere by every Reset; its property is the only one whose
		/// accessors lock on this.
		/// </summary>
		private CSimScene _scene;

		// The image zoom factor between 90 (W) and 90/8 (N, max zoom)
		private EImageZoom _imageZoom;

		// and its brightness
		// depends on the current distance measurement (between 80 and 100% of target intensity)
		private EImageBrightness _imageBrightness;

		// also depends on distance measurement
		private EImageMode _imageMode;

		// When a distance measurement is made, this is turned on and off automatically
		private ELaserMode _laserMode;

		// Influences the precision and default initialization
		private ELevelMode _levelMode;

		private ETiltSensorMode _levelSensitivity;

		// tilt viewer mode
		private EInclinationPlaneState _inclinationPlaneState;

		private ENetworkAccess _networkAccess;

		private CSensorBatteryState _batteryState;

		// PIN protecting the device; 0 means no PIN is set
		private int _pin;

		/// <summary>
		/// Sent as the second argument of every event raised through the parameterless Notify.
		/// </summary>
		private ESensorState _state;

		/// <summary>
		/// Reset and the four-argument constructor create new axis objects rather than reusing
		/// them, so a reference obtained earlier from AxisData keeps pointing at the old object.
		/// </summary>
		private CSimAxisData _hAxisData;
		private CSimAxisData _vAxisData;

		/// <summary>
		/// Each ESystemError or ESystemWarning value is cast to ushort before it is combined, so
		/// only its low 16 bits take part.
		/// </summary>
		private ushort _systemErrors;
		private ushort _systemWarnings;
		#endregion

		#region standard IHardwareInterface properties
		/// <summary>
		/// The SimSensor's virtual scene (not an actual device property)
		/// </summary>
		public CSimScene Scene
		{
			get { lock (this) { return _scene; } }
			// Notify is called after the lock is released, so handlers run outside it.
			set { lock (this) { _scene = value; } Notify(); }
		}

		/// <summary>
		/// The image zoom factor between 90 (W) and 90/8 (N, max zoom); not dependent on distance
		/// </summary>
		public EImageZoom ImageZoom
		{
			get { return _imageZoom; }
			// This setter and the other plain setters below raise the event even when the new
			// value equals the old one.
			set { _imageZoom = value; Notify(); }
		}

		/// <summary>
		/// Image brightness - dependent on caliper measurement (80..100%) and/or lamp activation
		/// </summary>
		public EImageBrightness ImageBrightness
		{
			get { return _imageBrightness; }
			set { _imageBrightness = value; Notify(); }
		}

		/// <summary>
		/// Overview vs. target search
		/// </summary>
		public EImageMode ImageMode
		{
			get { return _imageMode; }
			set { _imageMode = value; Notify(); }
		}

		/// <summary>
		/// The laser on/off image mode
		/// </summary>
		public ELaserMode LaserMode
		{
			get { return _laserMode; }
			set { _laserMode = value; Notify(); }
		}

		/// <summary>
		/// Level depencende mode: standard, precise, or manual (for zero elevation/elevation face)
		/// </summary>
		public ELevelMode LevelMode
		{
			get { return _levelMode; }
			set { _levelMode = value; Notify(); }
		}

		/// <summary>
		/// NoTilt (inf. sensitive), standard, or high (precise)
		/// </summary>
		public ETiltSensorMode LevelSensitivity
		{
			get { return _levelSensitivity; }
			set { _levelSensitivity = value; Notify(); }
		}

		/// <summary>
		/// Specifies if the sensor compensates inclination inside and/or outside of tilting range
		/// </summary>
		public EInclinationPlaneState InclinationPlaneState
		{
			get { return _inclinationPlaneState; }
			set { _inclinationPlaneState = value; Notify(); }
		}

		public EPositionFace Face
		{
			// Derived from the vertical axis angle on every read; no field holds the face.
			get { return Definitions.GetFace(AxisData(EPositionAxis.Vertical).Angle); }
		}

		public ENetworkAccess NetworkAccess
		{
			get { return _networkAccess; }
			set { _networkAccess = value; Notify(); }
		}

		public int WlanSignalStrength
		{
			// Fixed at 100 whatever NetworkAccess is set to.
			get { return 100; }
		}

		public CSensorBatteryState BatteryState
		{
			get { return _batteryState; }
			set { _batteryState = value; Notify(); }
		}

		/// <summary>
		/// The simulated device's PIN; 0 means no PIN is set
		/// </summary>
		public int Pin
		{
			get { return _pin; }
			set { _pin = value; Notify(); }
		}

		public int SerialNumber
		{
			get { return -1; }
		}

		public int EquipmentNumber
		{
			get { return 100000000; }
		}

		/// <summary>
		/// The getter returns the local time of day in hours, with minutes as a fraction; for
		/// example, 14:30 gives 14 + 30/60 = 14.5.
		/// </summary>
		public double OperatingHours
		{
			// From the runtime!
			get { DateTime now = DateTime.Now; return now.Hour + (System.DateTime.Now.Minute / 60.0); }
			// Assigned values are discarded.
			set { }
		}

		// This property has specific sim functionality; it supports to test without explicitly driving motors
		public CSensorDirection SensorDirection
		{
			// Builds a new object on each read from both axes' Angle and NiAngle values; the last
			// argument is 5 in level mode D and 1 otherwise, as "ma" reports.
			get { return new CSensorDirection(_hAxisData.Angle, _vAxisData.Angle, _hAxisData.NiAngle, _vAxisData.NiAngle, _levelMode == ELevelMode.Disabled ? 5 : 1); }
		}

		/// <summary>
		/// Sensor readiness; Usually, this property is set to EReady by CSimControllerAdapter's methods
		/// </summary>
		public ESensorState State
		{
			get { return _state; }
			set { _state = value; Notify(); }
		}

		// The connection to accessory device is not simulated
		public bool SecurityEnabled
		{
			get { return false; }
		}
		#endregion

		#region ctors
		/// <summary>
		/// Implements the default sensor states (resetted state)
		/// </summary>
		public CSimSensorData() { Reset(); }

		/// <summary>
		/// One applicable ctor
		/// </summary>
		/// <param name="state"></param>
		/// <param name="hz"></param>
		/// <param name="v"></param>
		/// <param name="networkAccess"></param>
		public CSimSensorData(ESensorState state, double hz, double v, ENetworkAccess networkAccess) { Reset(state, hz, v, networkAccess); }
		#endregion

		#region ctor helper
		/// <summary>
		/// Calls the parameterless Reset first so every other field gets its default, then
		/// overrides the state and network access and replaces the axis objects Reset created.
		/// While the constructor runs, no handler can be attached yet, so the Notify calls inside
		/// Reset reach no one.
		/// </summary>
		private void Reset(ESensorState state, double hz, double v, ENetworkAccess networkAccess)
		{
			Reset();
			_state = state;
			_networkAccess = networkAccess;
			_hAxisData = new CSimAxisData(this, EPositionAxis.Horizontal, hz, EPositionDirection.Positive, -1);
			_vAxisData = new CSimAxisData(this, EPositionAxis.Vertical, v, EPositionDirection.Positive, -1);
		}
		#endregion

		#region non-standard functionality - used for simulation
		/// <summary>
		/// Not an actual device property; sets current horizontal and vertical axis angles
		/// </summary>
		/// <param name="hz"></param>
		/// <param name="v"></param>
		public void SetAngles(double hz, double v)
		{
			// Both angles are written before the single Notify, so listeners see the new pair
			// together.
			_hAxisData.Angle = hz;
			_vAxisData.Angle = v;
			Notify();
		}
		#endregion

		#region axis data access
		/// <summary>
		/// Provides access to the current device axis data, based on emulation - independent for h- and vAxis
		/// </summary>
		/// <param name="axis"></param>
		/// <returns></returns>
		public IAxisData AxisData(EPositionAxis axis)
		{
			switch (axis)
			{
				case EPositionAxis.Horizontal: return _hAxisData;
				case EPositionAxis.Vertical: return _vAxisData;
				// Any axis value other than H or V gives null.
				default: return null;
			}
		}

		/// <summary>
		/// Access to the current emulation axis data, e.g. Orientation spaces etc.
		/// </summary>
		/// <param name="axis"></param>
		/// <returns></returns>
		public CSimAxisData AccessibleAxisData(EPositionAxis axis)
		{
			// For H and V the cast gives the stored simulator object; for other values the null
			// passes through the cast unchanged.
			return (CSimAxisData)AxisData(axis);
		}
		#endregion

		#region public
		/// <summary>
		/// Resets all members to default values - available in devices, too (Reset); sets state to EReady
		/// </summary>
		public void Reset()
		{
			// normal state after a (SIM) 'Reset'
			_state = ESensorState.Ready;
			_networkAccess = ENetworkAccess.Wlan;

			// Angles start as NaN; within this class only SetAngles and the four-argument
			// constructor give them values.
			_hAxisData = new CSimAxisData(this, EPositionAxis.Horizontal, double.NaN, EPositionDirection.Positive, -1);
			_vAxisData = new CSimAxisData(this, EPositionAxis.Vertical, double.NaN, EPositionDirection.Positive, -1);

			// To enable the CTestControlsPanel Queries member properties
			_scene = new CSimSphere(this, 10.0);

			// Camera
			_imageZoom = EImageZoom.Wide;
			_imageBrightness = EImageBrightness.Normal;
			_imageMode = EImageMode.LiveImageDisabled;
			_laserMode = ELaserMode.Off;

			// Convert.ToChar throws unless the setting is exactly one character long. That
			// character's code is then truncated to a byte and cast to the enum.
			string levelMode = CConfiguration.Instance.SystemSettings.LevelMode;
			_levelMode = (ELevelMode)(byte)Convert.ToChar(levelMode);
			_levelSensitivity = ETiltSensorMode.Sensitive;
			_inclinationPlaneState = EInclinationPlaneState.UpToDate;

			_batteryState = new CSensorBatteryState(24.0, 6);

			// These two calls raise the event twice when handlers are attached; the rest of Reset
			// raises none.
			SetErrors(0);
			SetWarnings(0);
		}

		/// <summary>
		/// Sets simulated errors
		/// </summary>
		/// <param name="errorBits"></param>
		public void SetErrors(ushort errorBits)
		{
			// Replaces the whole mask, whereas Set and Clear change single flags.
			_systemErrors = errorBits;
			Notify();
		}

		/// <summary>
		/// Gets simulated errors
		/// </summary>
		/// <returns></returns>
		public ushort GetErrors()
		{
			return _systemErrors;
		}

		/// <summary>
		/// Sets a simulated error
		/// </summary>
		/// <param name="error"></param>
		public void Set(ESystemError error)
		{
			// Setting a flag that is already set leaves the mask unchanged but still notifies.
			_systemErrors |= (ushort)error;
			Notify();
		}

		/// <summary>
		/// Clears a simulated error
		/// </summary>
		/// <param name="error"></param>
		public void Clear(ESystemError error)
		{
			ushort cleared = (ushort)error;
			// The ~ operator yields an int, so the result is cast back to ushort; for example,
			// mask 0x0005 with flag 0x0004 gives 0x0005 & 0xFFFB = 0x0001.
			_systemErrors &= (ushort)~cleared;
			Notify();
		}

		/// <summary>
		/// Checks simulated errors
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool IsSet(ESystemError error)
		{
			// True when any bit of the given value is set, so a value that combines several flags
			// matches if only one of them is set; a zero value always gives false.
			int test = _systemErrors & (ushort)error;
			return (test > 0);
		}

		/// <summary>
		/// Sets simulated warnings
		/// </summary>
		/// <param name="warningBits"></param>
		public void SetWarnings(ushort warningBits)
		{
			// Replaces the whole warning mask; the single-flag Set and Clear overloads below work
			// like their error counterparts.
			_systemWarnings = warningBits;
			Notify();
		}

		/// <summary>
		/// Gets simulated warnings
		/// </summary>
		/// <returns></returns>
		public ushort GetWarnings()
		{
			return _systemWarnings;
		}

		/// <summary>
		/// Sets a simulated warning
		/// </summary>
		/// <param name="warning"></param>
		public void Set(ESystemWarning warning)
		{
			_systemWarnings |= (ushort)warning;
			Notify();
		}

		/// <summary>
		/// Clears a simulated warning
		/// </summary>
		/// <param name="warning"></param>
		public void Clear(ESystemWarning warning)
		{
			ushort cleared = (ushort)warning;
			_systemWarnings &= (ushort)~cleared;
			Notify();
		}

		/// <summary>
		/// Checks a simulated warning
		/// </summary>
		/// <param name="warning"></param>
		/// <returns></returns>
		public bool IsSet(ESystemWarning warning)
		{
			int test = _systemWarnings & (ushort)warning;
			return (test > 0);
		}
		#endregion

		#region Eventhandling
		/// <summary>
		/// With passThis false, listeners get a null sender and EUnknown instead of this instance
		/// and its current state.
		/// </summary>
		internal void Notify(bool passThis)
		{
			// Does nothing when no handler is attached.
			if (SensorDataChanged != null)
			{
				if (passThis) SensorDataChanged(this, _state);
				else SensorDataChanged(null, ESensorState.Undefined);
			}
		}

		/// <summary>
		/// Internal, so other classes in the same assembly can raise the event for this instance.
		/// </summary>
		internal void Notify()
		{
			Notify(true);
		}
		#endregion
	}
}
