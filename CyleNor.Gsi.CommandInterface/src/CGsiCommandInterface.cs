/*
 * Public face of the GSI serial command subsystem. It keeps the port settings until InitInstance
 * creates the CImplementation that does the serial work. Consumers register one power-on, one
 * power-off and one general command callback; the implementation calls back into the Notify
 * methods, which run the matching callback. Callback slots are guarded by _eventLock: each Notify
 * method copies the delegate under the lock and invokes it outside the lock.
 */
using System;
using System.IO.Ports;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
  public class CGsiCommandInterface : Subsystem
  {
    private readonly object _eventLock = new object();
    private readonly string _serverPort;
    private readonly int _baudRate;
    private readonly Parity _parity;

    private GsiCommandReceivedHandler _commandReceived;
    private GsiCommandReceivedHandler _powerOn;
    private GsiCommandReceivedHandler _powerOff;

    /// <summary>
    /// Write-only slot: assigning replaces any earlier callback instead of adding to it, and null
    /// clears it.
    /// </summary>
    public GsiCommandReceivedHandler CommandReceived
    {
      set
      {
        lock (_eventLock)
        {
          _commandReceived = value;
        }
      }
    }

    public GsiCommandReceivedHandler PowerOn
    {
      set
      {
        lock (_eventLock)
        {
          _powerOn = value;
        }
      }
    }

    public GsiCommandReceivedHandler PowerOff
    {
      set
      {
        lock (_eventLock)
        {
          _powerOff = value;
        }
      }
    }

    public CGsiCommandInterface(string gsiServerPort, int baudRate, Parity parity)
      : base("CyleNor.Gsi.CommandInterface")
    {
      _serverPort = gsiServerPort;
      _baudRate = baudRate;
      _parity = parity;
    }

    public SyncObject SendResponse(CGsiResponse response)
    {
      // Wraps the response in a CCommandSendResponse for the subsystem's Execute; the returned
      // SyncObject reports when sending finishes.
      return Execute(new CCommandSendResponse(_Implementation, response));
    }

    public CGsiCommand GetCommand(string commandStr)
    {
      // A new parser is created for each call, so parsing keeps no state between calls.
      var parser = new CGsiParser();
      return parser.GetCommand(commandStr);
    }

    public override void ExitInstance()
    {
      base.ExitInstance();

      CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
    }

    public override void InitInstance()
    {
      // The error table is registered and the implementation created before base.InitInstance,
      // which needs _Implementation set.
      CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);

      _Implementation = new CImplementation(this, _serverPort, _baudRate, _parity);
      base.InitInstance();
    }

    internal void NotifyPowerOn(CGsiCommand command)
    {
      GsiCommandReceivedHandler handler;

      lock (_eventLock)
      {
        handler = _powerOn;
      }

      InvokeHandler(command, handler);
    }

    internal void NotifyPowerOff(CGsiCommand command)
    {
      GsiCommandReceivedHandler handler;

      lock (_eventLock)
      {
        handler = _powerOff;
      }

      InvokeHandler(command, handler);
    }

    internal void NotifyCommandReceived(CGsiCommand command)
    {
      GsiCommandReceivedHandler handler;

      lock (_eventLock)
      {
        handler = _commandReceived;
      }

      InvokeHandler(command, handler);
    }

    /// <summary>
    /// A callback failure is logged and rethrown as CExceptionGsiCommandFailed with IdeUnexpected.
    /// A missing callback throws with IdeNoConsumer, which CImplementation.OnEventExecutionError
    /// turns into an InstrumentBusy warning response.
    /// </summary>
    private void InvokeHandler(CGsiCommand command, GsiCommandReceivedHandler handler)
    {
      var implementation = (CImplementation)_Implementation;

      if (handler != null)
      {
        try
        {
          handler(this, command);
        }
        catch (Exception exception)
        {
          implementation.Logger.Error(string.Format("executing command {0} failed", command), exception);
          throw new CExceptionGsiCommandFailed(ID.IdeUnexpected, command);
        }
      }
      else
      {
        implementation.Logger.Warn(string.Format("no callback registered handle: {0}", command));
        throw new CExceptionGsiCommandFailed(ID.IdeNoConsumer, command);
      }
    }

    internal bool IsPowerOnEventSubscribed()
    {
      bool subscribed;

      lock (_eventLock)
      {
        subscribed = _powerOn != null;
      }

      return subscribed;
    }

    internal bool IsPowerOffEventSubscribed()
    {
      bool subscribed;

      lock (_eventLock)
      {
        subscribed = _powerOff != null;
      }

      return subscribed;
    }

    internal bool IsCommandReceivedEventSubscribed()
    {
      bool subscribed;

      lock (_eventLock)
      {
        subscribed = _commandReceived != null;
      }

      return subscribed;
    }
  }
}
