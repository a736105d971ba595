/*
 * Reads the sensor's PIN status after a PIN or PUK check and routes the machine by it. Do waits up
 * to TcpTimeout ms for the reply, translates it, attaches it to the current command and marks the
 * action done. It then forwards the status to the context before choosing the next state. Statuses
 * 0 and 3 continue into sensor init, 1 requires a PIN, 2 requires a PUK, and 4 or an error reply
 * locks the sensor. An unknown status ends in a cleanup-stop exception.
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
  internal class CStateSecurityGettingPinStatus : CStateConfiguringSecurity
  {
    /// <summary>
    /// Holds the single instance; Instance returns null before Create and after Delete.
    /// </summary>
    private static CStateSecurityGettingPinStatus _Instance;
    /// <summary>
    /// provide reference to an singleton object representing this state
    /// </summary>
    public static CStateSecurityGettingPinStatus Instance
    {
      get { return _Instance; }
    }

    /// <summary>
    /// initialize tyhe singleton object
    /// </summary>
    public static void Create()
    {
      _Instance = new CStateSecurityGettingPinStatus();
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
      // The current command context is cast to CCommandSensor so that the translated reply can be
      // attached to it.
      var Command = (CCommandSensor)p_Context.GetCurrentCommandContext();
      try
      {

        var Result = p_Context.WaitOnActionDone(Response, InterruptReasonMask.WakeMaskDefault,
          Context.TcpTimeout);
        if (Result == EInterruptReason.ActionsDone)
        {
          var Reply = Context.CommandInterpreter.Translate(Response);
          // The reply is attached to the command before Done and before the status is checked, so
          // error replies reach the command too.
          Command.AssembleResult(Reply);
          Action.Done();
          if (!Reply.IsError)
          {
            // The status is forwarded to the context before the switch, so the context is updated
            // even when the value is unknown and the default case throws.
            var PinStatus = (int) Reply.Result;

            // forward status
            Context.UpdatePinStatus(PinStatus);

            switch (PinStatus)
            {
              case 0:
              case 3:
                this.StartSensorInit(p_Context);
                break;
              case 2:
                {
                  p_Context.ChangeState(CStateSecurityPukRequired.Instance);
                  break;
                }
              case 1:
                {
                  p_Context.ChangeState(CStateSecurityPinRequired.Instance);
                  break;
                }
              case 4:
                {
                  p_Context.ChangeState(CStateSecurityLocked.Instance);
                  break;
                }
              // For example, status 5 lands here. The exception is thrown inside the try and
              // passes through the rethrow handler below unchanged.
              default:
                throw new ExceptionCleanupStop(ID.Id,
                  ID.IdePin);
            }
          }
          else
          {
            Context.Logger.Warn($"\"pin {(char) Action.PinAction}\" failed with error @E{Reply.ErrorCode:0000}");
            // An error reply locks the sensor instead of failing the state machine.
            p_Context.ChangeState(CStateSecurityLocked.Instance);
          }
        }
        else if (Result == EInterruptReason.Timeout)
        {
          Context.Logger.Error($"\"pin {(char) Action.PinAction}\" timed out after {Context.TcpTimeout}ms");
          // Caught by the general handler below like any other failure; other interrupt reasons
          // return with no state change.
          throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface Error)
      {
        Context.Logger.Error("pin status failed due to bad reply", Error);
        Action.Done();
        throw new ExceptionCleanupStop(ID.Id,
          ID.IdePin, Error);
      }
      catch (ExceptionCleanupStop)
      {
        // Without this handler, the cleanup-stop raised by the default case would fall into the
        // general handler and become a cleanup-initialize with an interpreter abort. Done already
        // ran for that case, so it is not called again here.
        throw;
      }
      catch (Exception Error)
      {
        Context.Logger.Error("pin status failed", Error);
        Action.Done();
        // Only this general path aborts the interpreter before raising the cleanup-initialize
        // exception.
        Context.CommandInterpreter.Abort();
        throw new ExceptionCleanupInitialize(ID.Id,
          ID.IdePin, Error);
      }
    }
  }
}
