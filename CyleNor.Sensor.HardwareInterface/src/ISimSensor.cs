using System;
using System.Net.Sockets;

using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <summary>
  /// Interface for a simulated sensor.
  /// </summary>
  public interface ISimSensor
  {
    /// <summary>
    /// Non-const sensor data object. 
    /// </summary>
    ISensorData SensorData { get; }


    /// <summary>
    /// Command interface for all kind of requests from the TPS-Server.
    /// </summary>
    /// <param name="p_ConnectionManager">Connection manager holding the socket which corresponds to the command channel</param>
    /// <param name="p_ConnectionName">Identification of the request channel (TcpCmd or UdpCmd)</param>
    SyncObject ExecuteCommand(IConnectionManager p_ConnectionManager, String p_ConnectionName);


    /// <summary>
    /// Enables event messages sent to the current client event channel.
    /// </summary>
    void EnableEventChannel(IEventGenerator p_EventGenerator);

    /// <summary>
    /// Disables event messages sent to the current client event channel.
    /// </summary>
    void DisableEventChannel(Socket p_EventChannel);

    /// <summary>
    /// <p_Result>
    /// <para>
    /// $BTRUE if event messages are sent to the current event channel, false otherwise.
    /// </para>
    /// </p_Result>
    /// <p_Description>
    /// Returns whether event messages are sent to the event channel or not.
    /// </p_Description>
    /// </summary>
    Boolean IsEventChannelEnabled();
  }
}
