using System.Net.Sockets;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Tools;
using System.Globalization;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.Simulator
{
  /// <summary>
  /// factory responsible to create sim sensor subsystems
  /// </summary>
  public class CSimSensorFactory : CServerSubsystemFactory
  {
    #region user data
    static private bool _delayMotion = true;
    private SensorDataChangedHandler _sensorDataChanged;
    private ESceneKind _sceneKind;
    private object _sceneParameters;
    #endregion
    #region properties
    public static bool DelayMotion
    {
      get { return _delayMotion; }
      set { _delayMotion = value; }
    }
    #endregion
    #region constructor & destructor
    public CSimSensorFactory(string threadName, int[] ports, ILog logger,
      SensorDataChangedHandler sensorDataChangedHandler)
      : base(threadName, ports, logger)
    {
      _sensorDataChanged = sensorDataChangedHandler;
    }
    public override bool OnConnectionAccept(CTcpListener listener,
      Socket newSocket)
    {
      bool command = false;
      try
      {
        // a) command channel accept
        if (newSocket.LocalEndPoint.ToString().EndsWith(Ports[0].ToString(CultureInfo.InvariantCulture)))
        {
          command = _StartSessionHandler(newSocket);
          CreateScene();
        }
        // b) event channel accept --> one per client.
        else if (newSocket.LocalEndPoint.ToString().EndsWith(Ports[1].ToString(CultureInfo.InvariantCulture)))
        {
          CSimSensorInterface sensorInterface = (CSimSensorInterface)GetCorrespondingSessionHandler(newSocket);
          sensorInterface.EnableEventChannel(new CSimEventGenerator(sensorInterface.GetSubsystemID() + ".CSimEventGenerator", newSocket));
        }
      }
      catch(System.Exception ex)
      {
        Logger.Error("no client handler started!", ex);
      }
      // return true to signal Dispatcher that socket is already handled and does not have
      // to be added to list of sockets for select()-operation.
      return command;
    }
    /// <summary>
    /// client data received
    /// </summary>
    /// <param name="listener"></param>
    /// <param name="connectedSocket"></param>
    /// <returns>socket handled and don't add to read socket list</returns>
    public override bool OnDataReceived(IListener listener, Socket connectedSocket)
    {
      bool consumed = false;
      try
      {
        CSimSensorInterface sensorInterface = (CSimSensorInterface)GetSessionHandler(connectedSocket);
        if (connectedSocket.LocalEndPoint.ToString().EndsWith(Ports[0].ToString(CultureInfo.InvariantCulture)))
        {
          SyncObject syncObj = sensorInterface.ExecuteCommand(listener, sensorInterface.GetInstanceInfo());
          syncObj.Synchronize();
        }
        else if (connectedSocket.LocalEndPoint.ToString().EndsWith(Ports[1].ToString(CultureInfo.InvariantCulture)))
        {
          Logger.Warn("event channel is unidirectional only!");
        }
        else
        {
          Logger.Warn("data received on unhandled channel: " + connectedSocket.LocalEndPoint);
          consumed = true;
        }
      }
      catch (System.Exception ex)
      {
        Logger.Error("unable to handle command!", ex);
      }
      return consumed;
    }
    /// <summary>
    /// stop a client session after an BYE command has been received or
    /// the remote host has disconnected!
    /// </summary>
    /// <param name="listener"></param>
    /// <param name="connectedSocket"></param>
    public override bool OnTerminateSession(IListener listener, Socket connectedSocket)
    {
      bool terminated = false;
      // cmd channel closed?
      try
      {
        // a) command channel closed?
        if (connectedSocket.LocalEndPoint.ToString().EndsWith(Ports[0].ToString(CultureInfo.InvariantCulture)))
        {
          _StopSessionHandler(connectedSocket);
          terminated = true;
        }
        // b) event channel closed?
        else if (connectedSocket.LocalEndPoint.ToString().EndsWith(Ports[1].ToString(CultureInfo.InvariantCulture)))
        {
          CSimSensorInterface sensorInterface = (CSimSensorInterface)GetCorrespondingSessionHandler(connectedSocket);
          sensorInterface.DisableEventChannel(connectedSocket);
        }
        else
        {
          Logger.Warn("terminate request on unhandled channel: " + connectedSocket.LocalEndPoint);
        }
      }
      catch (System.Exception ex)
      {
        Logger.Error("unable to terminate session handler!", ex);
      }
      return terminated;
    }
    #endregion
    #region SensorInterface API
    public void SetLogLiveImageRequests(bool enabled)
    {
      // set enable state of each sim sensor instance
      foreach(Subsystem subsys in GetSessionHandlers().Values)
      {
        CSimSensorInterface simSensorInterface = subsys as CSimSensorInterface;
        if (simSensorInterface != null)
        {
          simSensorInterface.LogLiveImageRequests = enabled;
        }
      }
    }
    public void SetIgnoreLiveImageRequests(bool enabled)
    {
      // set enable state of each sim sensor instance
      foreach (Subsystem subsys in GetSessionHandlers().Values)
      {
        CSimSensorInterface simSensorInterface = subsys as CSimSensorInterface;
        if (simSensorInterface != null)
        {
          simSensorInterface.IgnoreLiveImageRequests = enabled;
        }
      }
    }
    public void SetScene(ESceneKind sceneKind, object sceneParamters)
    {
      _sceneKind = sceneKind;
      _sceneParameters = sceneParamters;

      CreateScene();
    }

    private void CreateScene()
    {
      foreach (Subsystem subsys in GetSessionHandlers().Values)
      {
        CSimSensorInterface simSensorInterface = subsys as CSimSensorInterface;
        if (simSensorInterface != null)
        {
          CSimSensorInterface sensorInterface = simSensorInterface;
          switch(_sceneKind)
          {
            case ESceneKind.Sphere:
              {
                double distance = (_sceneParameters != null) ? (double)_sceneParameters : 10;
                sensorInterface.CreateSceneSphere(distance);
              } break;
            case ESceneKind.Room:
              sensorInterface.CreateSceneRoom();
              break;
            case ESceneKind.Room2:
              sensorInterface.CreateSceneRoom2();
              break;
            case ESceneKind.Room3:
              sensorInterface.CreateSceneRoom3();
              break;
          }
        }
      }
    }
    #endregion
    #region private members
    private bool _StartSessionHandler(Socket socket)
    {
      // create simSensor subsystem and store it in hash table
      string clientName = socket.RemoteEndPoint.ToString();
      CSimSensorInterface subsys = new CSimSensorInterface("CyleNor.Sensor.Simulator", clientName);
      subsys.InitInstance();
      subsys.SensorData.SensorDataChanged += _sensorDataChanged;
      AddSessionHandler(socket, subsys);
      return true;     // always true ==> don't add socket to readable sockets...
    }
    private void _StopSessionHandler(Socket connectedSocket)
    {
      // remove simSensor subsystem from hash table and terminate it
      CSimSensorInterface subsys = (CSimSensorInterface)RemoveSessionHandler(connectedSocket);
      subsys.AccessibleSensorData.SensorDataChanged -= _sensorDataChanged;
      subsys.ExitInstance();
    }
    #endregion
  } // CSimSensorFactory
} // namespace CyleNor.Sensor.Simulator
