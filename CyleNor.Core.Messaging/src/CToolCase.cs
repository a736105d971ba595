using System;
using System.Collections.Generic;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Class contains Items which are specific for the application.
  /// </summary>
  public class CToolCase
  {
    private Object _Tools;
    private IWorkItemQueue _WorkItemQueue;

    /// <summary>
    /// Object which is problem specific.
    /// </summary>
    public Object Tools
    {
      get { return _Tools; }
    }

    /// <summary>
    /// Queue to be used to queue custom work items for asynchronous execution
    /// </summary>
    public IWorkItemQueue WorkItemQueue
    {
      get { return _WorkItemQueue; }
      set { _WorkItemQueue = value; }
    }

    public CToolCase(Object p_Tools, IWorkItemQueue p_WorkItemQueue)
    {
      _Tools = p_Tools;
      _WorkItemQueue = p_WorkItemQueue;
    }
  }
}
