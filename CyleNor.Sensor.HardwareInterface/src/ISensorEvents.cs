/*
 * Declares four event-channel notifications, each an EventReceivedHandler that receives the sensor
 * and event and returns a Boolean.
 */
using CyleNor.Sensor;
using CyleNor.Core.AsyncSubsystem;


namespace CyleNor.Sensor.HardwareInterface
{
  // interface providing event channel functionality
  public interface ISensorEvents
  {
    event EventReceivedHandler BatteryStateChanged;
    event EventReceivedHandler RemoteControlKeyPressed;
    event EventReceivedHandler InclinationPlaneChanged;
    event EventReceivedHandler SystemMessageReceived;
  }
}
