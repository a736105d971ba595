/*
 * Exposes the simulated sensor as an asynchronous subsystem. It owns the sensor data and two live
 * image flags, and forwards event-channel and command calls to the worker implementation that
 * InitInstance creates. The flags and scene swaps are guarded by this instance's lock, because the
 * UDP image server reads the flags from its own handler.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;
using CyleNor.Core.Communication;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.AsyncSubsystem;


namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Interface between the sensor and its clients.
	/// </summary>
	public class CSimSensorInterface : Subsystem, ISimSensor
	{
		public CSimSensorInterface(string subsystemId) : this(subsystemId, string.Empty)
		{
		}

		public CSimSensorInterface(string subsystemId, string instanceInfo) : base(subsystemId, instanceInfo)
		{
			// The network access kind is derived from instanceInfo; with the default empty string
			// it is Wlan.
			_sensorData = new CSimSensorData(ESensorState.Ready, 0.0, Math.PI / 2.0, GetNetworkAccess(instanceInfo));
			_logEnabled = false;
			_ignoreUdpRequests = false;
		}

		#region Public Properties

		/// <summary>
		/// Retrieves the sensor data.
		/// </summary>
		public ISensorData SensorData => _sensorData;

		/// <summary>
		/// Hands the concrete data to the assembly, so the state machine engine can write the
		/// sensor state and scenes can be replaced.
		/// </summary>
		internal CSimSensorData AccessibleSensorData => _sensorData;

		/// <summary>
		/// When true, the UDP image server logs each live image request period, receive and send.
		/// </summary>
		public bool LogLiveImageRequests
		{
			get
			{
				lock(this)
				{
					return _logEnabled;
				}
			}
			
			set
			{
				lock(this)
				{
					_logEnabled = value;
				}
			}
		}


		/// <summary>
		/// When true, the UDP image server still receives live image requests but sends no image
		/// back.
		/// </summary>
		public bool IgnoreLiveImageRequests
		{
			get
			{
				lock(this)
				{
					return _ignoreUdpRequests;
				}
			}
			
			set
			{
				lock(this)
				{
					_ignoreUdpRequests = value;
				}
			}
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Enables the event channel.
		/// </summary>
		/// <param name="simEventGenerator"></param>
		public void EnableEventChannel(IEventGenerator simEventGenerator)
		{
			// _Implementation exists only after InitInstance has run, and this and the other
			// forwarding methods rely on it.
			CSimSensorImplementation _simSensorImpl = (CSimSensorImplementation)_Implementation;
			_simSensorImpl.EnableEventChannel(simEventGenerator);
		}

		/// <summary>
		/// Disables the event channel.
		/// </summary>
		/// <param name="eventChannel"></param>
		public void DisableEventChannel(Socket eventChannel)
		{
			CSimSensorImplementation _simSensorImpl = (CSimSensorImplementation)_Implementation;
			_simSensorImpl.DisableEventChannel();
		}

		public bool IsEventChannelEnabled()
		{
			CSimSensorImplementation _simSensorImpl = (CSimSensorImplementation)_Implementation;
			return _simSensorImpl.IsEventInterfaceEnabled();
		}

		public SyncObject ExecuteCommand(IConnectionManager connectionManager, string connectionName)
		{
			// The connection manager and channel name are stored before the command is queued, so
			// the command finds them when it runs.
			CSimSensorImplementation _simSensorImpl = (CSimSensorImplementation)base._Implementation;
			_simSensorImpl.ConnectionManager = connectionManager;
			_simSensorImpl.CommandChannel = connectionName;

			SyncObject syncObj = Execute(new CSimCommandExecuteCommand(_Implementation));
			return syncObj;
		}

		#endregion

		internal void CreateSceneSphere(double radius)
		{
			lock(this)
			{
				// A new scene replaces the previous one under the lock, and each scene is built
				// over the shared sensor data.
				_sensorData.Scene = new CSimSphere(_sensorData, radius);
			}
		}

		internal void CreateSceneRoom()
		{
			lock(this)
			{
				_sensorData.Scene = new CSimRoom(_sensorData);
			}
		}

		internal void CreateSceneRoom2()
		{
			lock(this)
			{
				_sensorData.Scene = new CSimRoom2(_sensorData);
			}
		}

		internal void CreateSceneRoom3()
		{
			lock(this)
			{
				_sensorData.Scene = new CSimRoom3(_sensorData);
			}
		}

		#region Private Methods

		private ENetworkAccess GetNetworkAccess(string peerAddr)
		{
			if (peerAddr.StartsWith("192.168.1."))
				return ENetworkAccess.Usb;
			return ENetworkAccess.Wlan;
		}

		#region Base class overrides

		public override void InitInstance()
		{
			// create worker instance implementation
			_Implementation = new CSimSensorImplementation(this);

			base.InitInstance();
		}

		public override void ExitInstance()
		{
			// An open event channel is closed before the base teardown runs.
			if (IsEventChannelEnabled())
				DisableEventChannel(null);

			base.ExitInstance();
		}

		#endregion

		#endregion

		#region Private Fields

		private readonly CSimSensorData _sensorData;
		private bool _logEnabled;
		private bool _ignoreUdpRequests;

		#endregion
	}
}
