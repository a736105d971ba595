/*
 * Wraps a tool's image and callback together with enabled and locked flags, and runs the callback
 * off the calling thread. ExecuteOnQueue hands Execute to the supplied work-item queue when there
 * is one, and to the thread pool otherwise. Execute logs any exception the callback throws instead
 * of letting it escape the worker. Changing Locked or Enabled raises ToolStateChanged so listeners
 * can refresh.
 */
using System;
using System.Drawing;
using System.Threading;

using log4net;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Application.Common {

	public class CAppTool {

		public const int MaxTools = 10;

		public delegate void ToolStateChangedHandler(object p_Sender);

		public event ToolStateChangedHandler ToolStateChanged;

		private bool _Locked;
		private bool _Enabled;

		private Image _Image;
		private Image _LockedImage;
		private ToolFunction _Callback;

		private ILog _Logger;

		private IWorkItemQueue _WorkItemQueue;

		public bool Lockable {
			// A tool counts as lockable only when a locked image was supplied.
			get { return _LockedImage != null; }
		}

		public bool Locked {
			get { return _Locked; }
			set {

				// Only a real change raises ToolStateChanged, so assigning the current value does
				// nothing; Enabled below follows the same rule and raises the same event.
				if (_Locked != value) {

					_Locked = value;

					NotifyLockChanged();
				}
			}
		}

		public bool Enabled {
			get { return _Enabled; }
			set {

				if (_Enabled != value) {

					_Enabled = value;

					NotifyLockChanged();
				}
			}
		}

		public Image Image {
			get { return _Image; }
			set { _Image = value; }
		}

		public Image LockedImage {
			get { return _LockedImage; }
			set { _LockedImage = value; }
		}

		public ToolFunction Callback {
			get { return _Callback; }
			set { _Callback = value; }
		}

		public CAppTool(Image p_Image, ToolFunction p_Callback)
			: this(p_Image, p_Callback, null, null) { }

		public CAppTool(Image p_Image, ToolFunction p_Callback, IWorkItemQueue p_WorkItemQueue)
			: this(p_Image, p_Callback, null, p_WorkItemQueue) { }

		public CAppTool(Image p_Image, ToolFunction p_Callback, Image p_LockedImage)
			: this(p_Image, p_Callback, p_LockedImage, null) { }

		public CAppTool(Image p_Image, ToolFunction p_Callback, Image p_LockedImage, IWorkItemQueue p_WorkItemQueue) {

			_Logger = LogManager.GetLogger(EPackages.Application.ToString());

			_Image = p_Image;
			_Callback = p_Callback;
			_LockedImage = p_LockedImage;

			// New tools start enabled and unlocked.
			_Enabled = true;
			_Locked = false;

			_WorkItemQueue = p_WorkItemQueue;
		}

		public void ExecuteOnQueue() {
			if (_WorkItemQueue != null) {
				// Execute ignores its state argument, so null is queued with it.
				WaitCallback doTheWork = Execute;
				_WorkItemQueue.QueueWorkItem("Tool", doTheWork, null);
			}
			else
				ExecuteOnPool();
		}

		public void ExecuteOnPool() {

			WaitCallback doTheWork = Execute;
			ThreadPool.QueueUserWorkItem(doTheWork);
		}

		/// <summary>
		/// Runs the callback on the current thread without checking Enabled or Locked; a null
		/// callback makes this do nothing.
		/// </summary>
		public void Execute(object p_State) {

			if (_Callback != null) {

				try
				{
					_Callback();
				}
				catch (ExceptionCore exc)
				{
					_Logger.Error("Error in tool callback (" + exc.GetInternalInfo() + ")", exc);
				}
				catch (Exception exc)
				{
					_Logger.Error("Error in tool callback!", exc);
				}
			}
		}

		private void NotifyLockChanged() {

			if (ToolStateChanged != null) {
				ToolStateChanged(this);
			}
		}

	}
}
