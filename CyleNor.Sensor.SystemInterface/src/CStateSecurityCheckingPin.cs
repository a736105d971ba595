/*
 * Waits for the reply to a PIN check command and, once a reply arrives, queries the PIN status
 * whether or not the check succeeded. Do blocks on the PIN action's server sync object for at most
 * TcpTimeout ms. It then translates the reply, marks the action done and reuses the same
 * CActionPin as a status request. A malformed reply ends in a cleanup-stop exception; any other
 * failure aborts the command interpreter and ends in a cleanup-initialize exception.
 */
using System;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
  internal class CStateSecurityCheckingPin : CStateConfiguringSecurity
  {
    /// <summary>
    /// Holds the single instance; Instance returns null before Create and after Delete.
    /// </summary>
    private static CStateSecurityCheckingPin _Instance;
    /// <summary>
    /// provide reference to an singleton object representing this state
    /// </summary>
    public static CStateSecurityCheckingPin Instance
    {
      get { return _Instance; }
    }

    /// <summary>
    /// initialize tyhe singleton object
    /// </summary>
    public static void Create()
    {
      _Instance = new CStateSecurityCheckingPin();
    }
    /// <summary>
    /// dispose the singleton object
    /// </summary>
    public static void Delete()
    {
      _Instance = null;
    }

    /// <see cref="IState.Do(StateMachineContext, object[])"/>
    public override void Do(StateMachineContext p_Context, object[] p_Parameters)
    {
      var Context = (CSensorImplementation)p_Context;
      var Action = (CActionPin)p_Context.GetAction(CActionPin.ActionID);
      var Response = (SyncObject<CMessage>)Action.GetServerSyncObj();
      try
      {
        var Result = p_Context.WaitOnActionDone(Response, InterruptReasonMask.WakeMaskDefault,
          Context.TcpTimeout);
        if (Result == EInterruptReason.ActionsDone)
        {
          var Reply = Context.CommandInterpreter.Translate(Response);
          Action.Done();
          // An error reply is only logged. The PIN is masked as four stars and the code is padded
          // to four digits, so error 7 prints as @E0007.
          if (Reply.IsError)
          {
            Context.Logger.Warn(
              $"\"pin {(char) Action.PinAction} ****\" failed with error @E{Reply.ErrorCode:0000}");
          }
          // Pin -1 and Status turn the same action into a status query for the next state.
          Action.Pin = -1;
          Action.PinAction = EPinAction.Status;
          p_Context.ChangeState(CStateSecurityGettingPinStatus.Instance, Action);
        }
        else if (Result == EInterruptReason.Timeout)
        {
          Context.Logger.Error(
            $"\"pin {(char) Action.PinAction} ****\" timed out after {Context.TcpTimeout}ms");
          // This exception is raised inside the try and is caught by the handlers below like any
          // other failure. An interrupt reason other than ActionsDone or Timeout returns from Do
          // with no state change.
          throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface Error)
      {
        Context.Logger.Error("pin check failed due to bad reply", Error);
        Action.Done();
        throw new ExceptionCleanupStop(ID.Id, ID.IdePin, Error);
      }
      catch (Exception Error)
      {
        Context.Logger.Error("pin check failed", Error);
        Action.Done();
        // The interpreter is aborted only on this general path, not for a malformed reply.
        Context.CommandInterpreter.Abort();
        throw new ExceptionCleanupInitialize(ID.Id, ID.IdePin, Error);
      }
    }
  }
}
