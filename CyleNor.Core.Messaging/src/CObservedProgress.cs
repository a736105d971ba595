/*
 * Links a background operation and its observer for progress and cancellation, on top of the
 * completion event inherited from CObservedTerminator. The observer calls UserCancel with a
 * confirmation callback, which raises Cancelled. Code handling Cancelled can then call
 * NotifyOperationCancelled to run that stored callback. If UserCancel has not run first, the
 * callback field is null and nothing happens.
 */
using System;

namespace CyleNor.Core.Messaging {
	/// <summary>
	/// Observes progress of a background operation. Signals end or cancellation of the operation.
	/// </summary>
	public class CObservedProgress : CObservedTerminator {

		public delegate void ConfirmCancellationHandler();

		public event EventHandler Cancelled = null;
		public event EventHandler ProgressPercentageChanged = null;

		private EProgressType _ProgressType;
		private int _PercentCompleted;
		private ConfirmCancellationHandler _ConfirmCancellation;

		public EProgressType ProgressType {
			get { return _ProgressType; }
		}

		public int PercentCompleted {
			get { return _PercentCompleted; }
			set {
				// Raises the event only on a real change: setting 40 twice raises it once. There
				// is no range check, so values outside 0 to 100 pass unchanged.
				if (value != _PercentCompleted) {
					_PercentCompleted = value;
					NotifyProgressPercentage();
				}
			}
		}

		public bool IsCancellable {
			get { return Cancelled != null; }
		}

		public CObservedProgress(EProgressType p_Type) {
			_ProgressType = p_Type;
		}

		public void UserCancel(ConfirmCancellationHandler p_CancellationHandler) {
			_ConfirmCancellation = p_CancellationHandler;
			if(Cancelled != null)
				Cancelled(this, null);
		}

		public void NotifyOperationCancelled() {
      if (_ConfirmCancellation != null)
        _ConfirmCancellation();
		}

		private void NotifyProgressPercentage() {
			if(ProgressPercentageChanged != null)
				ProgressPercentageChanged(this, null);
		}
	}
}
