/*
 * Central store for the sensor's settings, identity values, battery state, two axes and error and
 * warning bit masks. Almost every mutator, including setters on the owned CAxisData objects, ends
 * in Notify, which raises SensorDataChanged. Only State changes pass a real state to that event;
 * all other changes pass Undefined. Reset, run from the constructor, puts every value back to its
 * default or sentinel and creates new axis objects.
 */
using System;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Communication;

namespace CyleNor.Sensor.SystemInterface
{
	public class CSensorData : ISensorData
    {
		/// <summary>
		/// Handlers receive this object and either the new ESensorState or Undefined for plain data
		/// changes.
		/// </summary>
		public event SensorDataChangedHandler SensorDataChanged;
			
		private EImageZoom				_ImageZoom;
		private EImageBrightness		_ImageBrightness;
		private EImageMode				_ImageMode;
		private ELaserMode				_LaserMode;
		private ELevelMode				_LevelMode;
		private ETiltSensorMode			_LevelSensitivity;
		private EInclinationPlaneState	_InclinationPlaneState;
		private ENetworkAccess			_NetworkAccess;

		private CSensorBatteryState _BatteryState;

		private int					_SerialNumber;
		private int					_EquipmentNumber;
		private double				_OperatingHours;
		private ESensorState		_State;
		private int					_PinState;

		private CAxisData			_HAxisData;
		private CAxisData			_VAxisData;

		private ushort _SystemErrors;
		private ushort _SystemWarnings;

		public EImageZoom ImageZoom
		{
			get { return _ImageZoom; }
			set
			{
				_ImageZoom = value;
				Notify();
			}
		}

		public EImageBrightness ImageBrightness
		{
			get { return _ImageBrightness; }
			set
			{
				_ImageBrightness = value;
				Notify();
			}
		}

		public EImageMode ImageMode
		{
			get { return _ImageMode; }
			set
			{
				_ImageMode = value;
				Notify();
			}
		}

		public ELaserMode LaserMode
		{
			get { return _LaserMode; }
			set
			{
				_LaserMode = value;
				Notify();
			}
		}

		public ELevelMode LevelMode
		{
			get { return _LevelMode; }
			set
			{
				_LevelMode = value;
				Notify();
			}
		}
		
		public ETiltSensorMode LevelSensitivity
		{
			get { return _LevelSensitivity; }
			set
			{
				_LevelSensitivity = value;
				Notify();
			}
		}

		public EInclinationPlaneState InclinationPlaneState
		{
			get { return _InclinationPlaneState; }
			set
			{
				_InclinationPlaneState = value;
				Notify();
			}
		}
			
		/// <summary>
		/// Computed on each read from the vertical axis angle, so it follows that axis without a
		/// field of its own.
		/// </summary>
		public EPositionFace Face
		{
			get { return Definitions.GetFace(AxisData(EPositionAxis.Vertical).Angle); }
		}

		public ENetworkAccess NetworkAccess
		{
			get { return _NetworkAccess; }
			set
			{
				_NetworkAccess = value;
				Notify();
			}
		}

		public CSensorBatteryState BatteryState
		{
			get { return _BatteryState; }
			set
			{
				_BatteryState = value;
				Notify();
			}
		}

		public int SerialNumber
		{
			get { return _SerialNumber; }
			set
			{
				_SerialNumber = value;
				Notify();
			}
		}

		public int EquipmentNumber
		{
			get { return _EquipmentNumber; }
			set
			{
				_EquipmentNumber = value;
				Notify();
			}
		}

		public double OperatingHours
		{
			get { return _OperatingHours; }
			set
			{
				_OperatingHours = value;
				Notify();
			}
		}

		/// <summary>
		/// Unlike the other setters, this one notifies only when the value actually changes, and it
		/// passes the new state to handlers.
		/// </summary>
		public ESensorState State
		{
			get { return _State; }
			set
			{
				if (value != _State)
				{
					_State = value;
					Notify(_State);
				}
			}
		}

		public bool SecurityEnabled
		{
			// True for any non-zero pin state, including negative values.
			get { return _PinState != 0 ? true : false; }
		}

		/// <summary>
		/// Write-only, and it raises no notification, so handlers are not told when security is
		/// switched on or off.
		/// </summary>
		public int PinState
		{
			set
			{
				if (value != _PinState)
				{
					_PinState = value;
				}
			}
		}

		/// <summary>
		/// A new object is built on every read from the current angles, so it does not follow later
		/// changes.
		/// </summary>
		public CSensorDirection SensorDirection
		{
			get
			{
				return new CSensorDirection(
					_HAxisData.Angle,
					_VAxisData.Angle,
					_HAxisData.NiAngle,
					_VAxisData.NiAngle,
					LevelMode == ELevelMode.Enabled ? (int)CSensorDirection.EInclinedMode.Dual : (int)CSensorDirection.EInclinedMode.Single);
			}
		}

		/// <summary>
		/// Reset also creates the two axis objects, which AxisData and SensorDirection depend on.
		/// </summary>
		public CSensorData()
		{
			Reset();
		}

		//=====================================================================================
		// Accessor methods
        public IAxisData AxisData(EPositionAxis p_Axis)
		{
			// Returns null for any axis other than Horizontal or Vertical, for example Both.
			switch (p_Axis)
			{
				case EPositionAxis.Horizontal:
					return _HAxisData;

				case EPositionAxis.Vertical:
					return _VAxisData;
			}

			return null;
		}

		/// <summary>
		/// Writes fields directly, so the only notifications come from SetErrors and SetWarnings at
		/// the end: two events, both with Undefined. The axis objects are replaced, so any
		/// references to the old axes that callers hold stop being read here, although their
		/// setters still notify this owner.
		/// </summary>
		public void Reset()
		{
			_State					= ESensorState.Undefined;
			_PinState				= 0;
			_ImageZoom				= EImageZoom.Wide;
			_ImageBrightness		= EImageBrightness.Normal;
			_ImageMode				= EImageMode.LiveImageDisabled;
			_LaserMode				= ELaserMode.Off;
			_LevelMode				= ELevelMode.Enabled;
			_LevelSensitivity		= ETiltSensorMode.Sensitive;
			_InclinationPlaneState	= EInclinationPlaneState.Disabled;
			_NetworkAccess			= ENetworkAccess.Wlan;
			// Placeholder values until a real battery reading is stored.
			_BatteryState			= new CSensorBatteryState(0.0, Int32.MinValue);
			_SerialNumber			= -1;
			_EquipmentNumber			= -1;
			_OperatingHours			= Double.NaN;

			_HAxisData = new CAxisData(
				this,
				EPositionAxis.Horizontal,
				Double.NaN,
				EPositionDirection.Positive,
				-1);
			_VAxisData = new CAxisData(
				this,
				EPositionAxis.Vertical,
				Double.NaN,
				EPositionDirection.Positive,
				-1);

			SetErrors(0);
			SetWarnings(0);	
		}

		/// <summary>
		/// Replaces the whole error mask, whereas Set and Clear change only selected bits.
		/// </summary>
		public void SetErrors(ushort p_ErrorBits)
		{
			_SystemErrors = p_ErrorBits;
			Notify();
		}

		public ushort GetErrors()
		{
			return _SystemErrors;
		}		
		
		public void Set(ESystemError p_Error)
		{
			// Example: if the mask is 0x0001 and the error's value is 0x0004, the mask becomes
			// 0x0005.
			_SystemErrors |= (ushort)p_Error;
			Notify();
		}

		public void Clear(ESystemError p_Error)
		{
			ushort _BitsToClear = (ushort) p_Error;
			// The ~ operator promotes the ushort to int, so the result is cast back to ushort.
			// Example: if the mask is 0x0005 and the error's value is 0x0004, the mask becomes
			// 0x0001.
			_SystemErrors &= (ushort) ~_BitsToClear;
			Notify();
		}

		public bool IsSet(ESystemError p_Error)
		{
			// True when any bit of the value is set, so a value with several bits counts as set
			// when only one of them is present.
			int _Bits = _SystemErrors & ((ushort) p_Error);
			return _Bits > 0;
		}

		public void Set(ESystemWarning p_Warning)
		{
			// Same bitwise OR as Set for errors, but on the separate warning mask.
			_SystemWarnings |= (ushort) p_Warning;
			Notify();
		}
		
		public void SetWarnings(ushort p_WarningBits)
		{
			_SystemWarnings = p_WarningBits;
			Notify();
		}

		public ushort GetWarnings()
		{
			return _SystemWarnings;
		}
		
		public void Clear(ESystemWarning p_Warning)
		{
			ushort _BitsToClear = (ushort) p_Warning;
			// Same masking as Clear for errors: ~ promotes to int, so the result is cast back to
			// ushort.
			_SystemWarnings &= (ushort) ~_BitsToClear;
			Notify();
		}

		public bool IsSet(ESystemWarning p_Warning)
		{
			// As with errors, a partial overlap of bits is enough to return true.
			int _Bits = _SystemWarnings & ((ushort) p_Warning);
			return _Bits > 0;
		}

		// Accessor function that does not copy the data each we
		internal CAxisData AccessibleAxisData(EPositionAxis p_Axis)
		{
			// Gives internal callers the live CAxisData, whose setters notify this object; null
			// for any axis other than Horizontal or Vertical.
			return (CAxisData) AxisData(p_Axis);
		}
		
		internal void Notify(ESensorState p_NewState)
		{
			// The event is raised only when a handler is attached.
			if (SensorDataChanged != null)
			{
				SensorDataChanged(this, p_NewState);
			}
		}

		internal void Notify()
		{
			// Undefined tells handlers that this is a data change and not a state transition.
			Notify(ESensorState.Undefined);
		}
	}
}
