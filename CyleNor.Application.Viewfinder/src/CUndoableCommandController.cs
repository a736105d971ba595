using System.Threading;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Application.Viewfinder
{
  /// <summary>
  /// Controller for handling do and undo of undoable commands.
  /// </summary>
  internal class CUndoableCommandController
  {
    private CUndoableCommand _LastCommand;
    private readonly IWorkItemQueue _WorkItemQueue;

    /// <summary>
    /// Returns whether the last command is undoable.
    /// </summary>
    public bool IsUndoable
    {
      get { return (_LastCommand != null); }
    }

    /// <summary>
    /// Initializes a new instance of type CUndoableCommandController.
    /// </summary>
    /// <param name="p_WorkItemQueue">work item queue</param>
    public CUndoableCommandController(IWorkItemQueue p_WorkItemQueue)
    {
      _WorkItemQueue = p_WorkItemQueue;
    }

    /// <summary>
    /// Executes the specified command. Depending on undoable property
    /// will store the command for undo or not.
    /// </summary>
    /// <param name="p_Command">command</param>
    /// <param name="p_Undoable">undoable</param>
    public void Execute(CUndoableCommand p_Command, bool p_Undoable)
    {
      if (p_Command.ExecuteAsync)
        _WorkItemQueue.QueueWorkItem("Do " + p_Command, new WaitCallback(DoAsync), p_Command);
      else
        p_Command.Do();

      _LastCommand = (p_Undoable) ? p_Command : null;
    }

    /// <summary>
    /// Undoes the last command.
    /// </summary>
    public void Undo()
    {
      if (_LastCommand != null)
      {
        if (_LastCommand.ExecuteAsync)
          _WorkItemQueue.QueueWorkItem("Undo " + _LastCommand, new WaitCallback(UndoAsync), _LastCommand);
        else
          _LastCommand.Undo();

        _LastCommand = null;
      }
    }

    /// <summary>
    /// Clears the command controller.
    /// </summary>
    public void Clear()
    {
      _LastCommand = null;
    }

    /// <summary>
    /// Performs a command asynchronous.
    /// </summary>
    /// <param name="p_State">command</param>
    private void DoAsync(object p_State)
    {
      CUndoableCommand command = (CUndoableCommand) p_State;
      command.Do();
    }

    /// <summary>
    /// Undoes a command asynchronous.
    /// </summary>
    /// <param name="p_State">command</param>
    private void UndoAsync(object p_State)
    {
      CUndoableCommand command = (CUndoableCommand) p_State;
      command.Undo();
    }
  }
}
