/*
 * Runs the serial side of the GSI subsystem. It owns the serial port, the sender, the receiver and
 * a work-item queue for consumer callbacks. Received commands are queued as CCommandReceived on
 * the above-normal queue. NotifyConsumer then hands each command to the work-item queue, whose
 * items call the interface's power-on, power-off or general Notify method. Failures in those items
 * come back through OnEventExecutionError as error responses. The class also applies and reports
 * RS232 baud rate and parity settings, persisting changes to the system configuration.
 */
using System;
using System.IO.Ports;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using log4net;

namespace CyleNor.Gsi.CommandInterface
{
  public class CImplementation : SubsystemImplementation
  {
    /// <summary>
    /// The logger is named after the GsiInterface member of EPackages.
    /// </summary>
    private readonly ILog _logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.GsiInterface));
    private readonly string _serverPort;
    private readonly int _baudRate;
    private readonly Parity _parity;
    private CGsiSender _gsiSender;
    private CSerialPortInterface _serialPortInterface;
    private CGsiReceiver _gsiReceiver;
    private IWorkItemQueue _eventQueue;

    public ILog Logger
    {
      get { return _logger; }
    }

    public CImplementation(Subsystem subsystemInterface, string gsiServerPort, int baudRate, Parity parity)
      : base(subsystemInterface)
    {
      _serverPort = gsiServerPort;
      _baudRate = baudRate;
      _parity = parity;
    }

    /// <summary>
    /// Teardown runs roughly in reverse of InitInstance. The event queue stops first, the receiver
    /// is unsubscribed before it is disposed, and the serial port is disposed only after its sender
    /// and receiver are gone.
    /// </summary>
    public override void ExitInstance()
    {
      _eventQueue.Shutdown();
      _eventQueue = null;

      _gsiReceiver.MessageReceived -= OnGsiCommandReceived;
      _gsiReceiver.Dispose();
      _gsiReceiver = null;

      _gsiSender = null;

      _serialPortInterface.Dispose();
      _serialPortInterface = null;

      base.ExitInstance();

      _logger.Debug("deleted " + GetContextID());
    }

    public override void InitInstance()
    {
      _StateMachineEngine = new CStateMachineEngine(this);

      var dataBits = CConfiguration.Instance.SystemSettings.GsiDataBits;
      var stopBits = CConfiguration.Instance.SystemSettings.GsiStopBits;
      var handshake = CConfiguration.Instance.SystemSettings.GsiHandshake;
      // Data bits, stop bits and handshake come from configuration. Port name, baud rate and
      // parity come from the constructor, and the CRLF terminator is passed as the line
      // terminator.
      _serialPortInterface = new CSerialPortInterface(_serverPort, _baudRate, _parity, dataBits, stopBits, handshake, Convert.ToString(Constants.TERM_CRLF));

      _gsiSender = new CGsiSender(_serialPortInterface);
      _gsiReceiver = new CGsiReceiver(_serialPortInterface);
      _gsiReceiver.MessageReceived += OnGsiCommandReceived;

      // OnEventExecutionError is given to the queue; it handles the exceptions thrown by
      // InvokeHandler in the work items.
      _eventQueue = new CWorkItemQueue("Sensor.CommandInterface", OnEventExecutionError, _logger);

      base.InitInstance();

      _logger.Debug("created " + GetContextID());
    }

    internal void NotifyConsumer(CGsiCommand gsiCommand)
    {
      // PowerOn and PowerOnSilent both go to the power-on callback. Every kind other than PowerOff
      // goes to the general command callback.
      if (gsiCommand.Kind == EGsiCommand.PowerOn || gsiCommand.Kind == EGsiCommand.PowerOnSilent)
      {
        _eventQueue.QueueWorkItem(gsiCommand.ToString(), OnPowerOn, gsiCommand);
      }
      else if (gsiCommand.Kind == EGsiCommand.PowerOff)
      {
        _eventQueue.QueueWorkItem(gsiCommand.ToString(), OnPowerOff, gsiCommand);
      }
      else
      {
        _eventQueue.QueueWorkItem(gsiCommand.ToString(), OnExecuteCommandReceived, gsiCommand);
      }
    }

    /// <summary>
    /// Internal commands are Set on baud rate or parity, Conf on baud rate, parity, recording
    /// length or terminator, and any Invalid command. All others are external.
    /// </summary>
    internal bool IsInternal(CGsiCommand command)
    {
      var internalFlag = false;

      if (command.Kind == EGsiCommand.Set)
      {
        var setCommand = (CGsiCommandSet)command;
        internalFlag = setCommand.Spec == EGsiWordIndex.Rs232Baudate || setCommand.Spec == EGsiWordIndex.Rs232Parity;
      }
      else if (command.Kind == EGsiCommand.Conf)
      {
        var confCommand = (CGsiCommandConf)command;
        internalFlag = confCommand.Spec == EGsiWordIndex.Rs232Baudate || confCommand.Spec == EGsiWordIndex.Rs232Parity ||
          confCommand.Spec == EGsiWordIndex.Rs232RecordingLength || confCommand.Spec == EGsiWordIndex.Terminator;
      }
      else if (command.Kind == EGsiCommand.Invalid)
      {
        internalFlag = true;
      }

      _logger.Debug(string.Format("command {0} is {1}", command, internalFlag ? "internal" : "external"));
      return internalFlag;
    }

    /// <summary>
    /// Clears pending above-normal commands, queued callback items and the serial port state.
    /// </summary>
    internal void Reset()
    {
      FlushCommandQueue(EAsyncCallQueue.QueueAboveNormal);

      _eventQueue.Flush();
      _serialPortInterface.Reset();
    }

    /// <summary>
    /// Sends synchronously and returns a SyncObject that is already completed. Send errors are
    /// logged and attached to the SyncObject instead of being thrown.
    /// </summary>
    internal SyncObject SendResponse(CGsiResponse gsiResponse)
    {
      var sync = new SyncObject();

      try
      {
        _gsiSender.Send(gsiResponse);
        sync.SignalCompletion();
      }
      catch (Exception exception)
      {
        _logger.Error(string.Format("failed to send response: {0}", gsiResponse), exception);
        sync.AttachException(exception);
      }

      return sync;
    }

    /// <summary>
    /// Maps a GSI baud rate ID to a rate; for example, ID 5 gives 9600. Unknown IDs throw before
    /// anything changes. The new rate is saved to configuration before it is applied to the open
    /// port.
    /// </summary>
    internal void SetRs232BaudRate(int baudRateId)
    {
      int value;

      switch (baudRateId)
      {
        case 0:
          value = 1200;
          break;

        case 3:
          value = 2400;
          break;

        case 4:
          value = 4800;
          break;

        case 5:
          value = 9600;
          break;

        case 6:
          value = 19200;
          break;

        case 7:
          value = 38400;
          break;

        case 9:
          value = 57600;
          break;

        case 10:
          value = 115200;
          break;

        case 12:
          value = 14400;
          break;

        default:
          throw new ArgumentException(string.Format("invalid ID for RS232 BaudRate specified: {0}", baudRateId));
      }

      CConfiguration.Instance.SystemSettings.GsiBaudRate = value;
      CConfiguration.Instance.SystemSettings.Save();

      _serialPortInterface.BaudRate = value;

      _logger.Debug(string.Format("set RS232 BaudRate to {0}", value));
    }

    /// <summary>
    /// Maps ID 0, 1 and 2 to None, Odd and Even parity. Other IDs throw, and valid values are saved
    /// before the port is changed.
    /// </summary>
    internal void SetRs232Parity(int parityId)
    {
      Parity value;

      switch (parityId)
      {
        case 0:
          value = Parity.None;
          break;

        case 1:
          value = Parity.Odd;
          break;

        case 2:
          value = Parity.Even;
          break;

        default:
          throw new ArgumentException(string.Format("invalid Id for RS232 parity specified: {0}", parityId));
      }

      CConfiguration.Instance.SystemSettings.GsiParity = value;
      CConfiguration.Instance.SystemSettings.Save();

      _serialPortInterface.Parity = value;

      _logger.Debug(string.Format("set RS232 parity to {0}", value));
    }

    /// <summary>
    /// Reports the configured baud rate, not the port's current setting, as a GSI ID. Any rate not
    /// listed, 115200 included, is reported as 10.
    /// </summary>
    internal CGsiResponse ConfRs232BaudRate(CGsiCommand command)
    {
      int value;
      int baudRateValue = CConfiguration.Instance.SystemSettings.GsiBaudRate;

      switch (baudRateValue)
      {
        case 1200:
          value = 0;
          break;

        case 2400:
          value = 3;
          break;

        case 4800:
          value = 4;
          break;

        case 9600:
          value = 5;
          break;

        case 19200:
          value = 6;
          break;

        case 38400:
          value = 7;
          break;

        case 56000:
          value = 8;
          break;

        case 57600:
          value = 9;
          break;

        case 14400:
          value = 12;
          break;

        default:
          value = 10;
          break;
      }

      return new CGsiResponseConf(value, command);
    }

    internal CGsiResponse ConfRs232Parity(CGsiCommand command)
    {
      int value;
      var parityValue = CConfiguration.Instance.SystemSettings.GsiParity;

      // Even and Odd report 2 and 1; every other parity, such as Mark or Space, reports 0.
      switch (parityValue)
      {
        case Parity.Even:
          value = 2;
          break;

        case Parity.Odd:
          value = 1;
          break;

        default:
          value = 0;
          break;
      }

      return new CGsiResponseConf(value, command);
    }

    /// <summary>
    /// Always reports 1, whatever the configuration holds.
    /// </summary>
    internal CGsiResponse ConfRs232RecordingLength(CGsiCommand command)
    {
      return new CGsiResponseConf(1, command);
    }

    internal CGsiResponse ConfTerminator(CGsiCommand command)
    {
      return new CGsiResponseConf(1, command);
    }

    /// <summary>
    /// Turns a failed work item into a response. It defaults to a GeneralError error with no
    /// command. A CExceptionGsiCommandFailed supplies its command, and the no-consumer case becomes
    /// an InstrumentBusy warning. The response is queued above normal priority rather than sent
    /// directly.
    /// </summary>
    private void OnEventExecutionError(string name, Exception exception)
    {
      _logger.Error("failed to execute item " + name, exception);

      CGsiCommand command = null;
      EGsiReturnCode code = EGsiReturnCode.GeneralError;
      ECodeType type = ECodeType.Error;

      var commandFailedException = exception as CExceptionGsiCommandFailed;

      if (commandFailedException != null)
      {
        command = commandFailedException.CurrentCommand;

        if (commandFailedException.ExceptionID == ID.IdeNoConsumer)
        {
          code = EGsiReturnCode.InstrumentBusy;
          type = ECodeType.Warning;
        }
      }

      var response = new CGsiResponse(code, type, command);

      AddCommand(new CCommandSendResponse(this, response), EAsyncCallQueue.QueueAboveNormal);
    }

    private void OnGsiCommandReceived(CGsiReceiver sender, CGsiCommand command)
    {
      _logger.Debug(string.Format("adding command {0} to queue", command));
      AddCommand(new CCommandReceived(this, command), EAsyncCallQueue.QueueAboveNormal);
    }

    /// <summary>
    /// The work-item state arrives as object and is cast back to the command. GetInterface returns
    /// the owning CGsiCommandInterface, whose Notify method may throw back into the queue.
    /// </summary>
    private void OnPowerOn(object gsiCommand)
    {
      var command = (CGsiCommand)gsiCommand;
      var subsysInterface = (CGsiCommandInterface)GetInterface();
      subsysInterface.NotifyPowerOn(command);
    }

    private void OnPowerOff(object gsiCommand)
    {
      var command = (CGsiCommand)gsiCommand;
      var subsysInterface = (CGsiCommandInterface)GetInterface();
      subsysInterface.NotifyPowerOff(command);
    }

    private void OnExecuteCommandReceived(object gsiCommand)
    {
      var command = (CGsiCommand)gsiCommand;
      var subsysInterface = (CGsiCommandInterface)GetInterface();
      subsysInterface.NotifyCommandReceived(command);
    }
  }
}
