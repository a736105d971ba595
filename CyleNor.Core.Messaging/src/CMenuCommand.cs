/*
 * Menu entry that stores a callback, an optional work item queue and a demo flag. Every
 * constructor funnels into the six-argument one. Shorter overloads default to no substitutions, no
 * queue and, for the three-argument form, demo mode off. The class only holds these values;
 * nothing here runs the callback or touches the queue.
 */
using CyleNor.Core.AsyncSubsystem;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public class CMenuCommand : CMenuItem
	{
		private SimpleCommandDelegate _Callback;

		private IWorkItemQueue _WorkItemQueue;

		private bool _IsDemo;

		public SimpleCommandDelegate Callback
		{
			get
			{
				return _Callback;
			}
			set
			{
				_Callback = value;
			}
		}

		public IWorkItemQueue WorkItemQueue
		{
			get
			{
				return _WorkItemQueue;
			}
			set
			{
				_WorkItemQueue = value;
			}
		}

		public bool DemoMode
		{
			get
			{
				return _IsDemo;
			}
			set
			{
				_IsDemo = value;
			}
		}

		public CMenuCommand(string p_Text, SimpleCommandDelegate p_Callback, bool p_Enabled)
			: this(p_Text, (string[])null, false, p_Callback, null, p_Enabled)
		{

		}

		public CMenuCommand(string p_Text, bool p_IsDemo, SimpleCommandDelegate p_Callback, bool p_Enabled)
			: this(p_Text, (string[])null, p_IsDemo, p_Callback, null, p_Enabled)
		{
		}

		public CMenuCommand(string p_Text, string[] p_Substitutions, bool p_IsDemo, SimpleCommandDelegate p_Callback, bool p_Enabled)
			: this(p_Text, p_Substitutions, p_IsDemo, p_Callback, null, p_Enabled)
		{
		}

		public CMenuCommand(string p_Text, bool p_IsDemo, SimpleCommandDelegate p_Callback, IWorkItemQueue p_WorkItemQueue, bool p_Enabled)
			: this(p_Text, (string[])null, p_IsDemo, p_Callback, p_WorkItemQueue, p_Enabled)
		{

		}

		public CMenuCommand(string p_Text, string[] p_Substitutions, bool p_IsDemo, SimpleCommandDelegate p_Callback, IWorkItemQueue p_WorkItemQueue, bool p_Enabled)
			: base(p_Text, p_Substitutions, p_Enabled)
		{
			_Callback = p_Callback;
			_WorkItemQueue = p_WorkItemQueue;
			_IsDemo = p_IsDemo;
		}
	}
}
