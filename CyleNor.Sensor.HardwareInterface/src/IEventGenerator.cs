using System;
using System.Net.Sockets;

using CyleNor.Core.Communication;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <summary>
  /// Interface for a generator of sensor event messages.
  /// </summary>
  public interface IEventGenerator : IListener, IConnectionManager, IDisposable
  {
    /// <summary>
    /// Socket of the event channel.
    /// </summary>
    Socket EventChannel { get; }

    /// <summary>
    /// Event signalling data has been sent.
    /// </summary>
    event DataSendHandler DataSend;
  }
}
