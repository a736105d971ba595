/*
 * Shows confirm, assistant, advice, flash, data-entry and list popups by sending a popup message
 * through the CDispatcher singleton and blocking on Synchronize until it answers. Methods that
 * need an answer read sync.Result and cast it to the result type for that popup, so a result of
 * another type throws InvalidCastException. The Async variants pack the sender and id into an
 * object array and queue a private WaitCallback overload. That overload unpacks them and does the
 * same blocking send on a worker, so the caller returns at once.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.ExceptionManagement;
using System.Threading;

namespace CyleNor.Application.Common {
	public static class CPopupHelper {

		#region ConfirmSync

		public static CMessageResultConfirm ConfirmSync(object p_Sender, uint p_ConfirmId){
			// Passes an empty substitution array, so this call takes the same path as the overload
			// with substitutions.
			return ConfirmSync(p_Sender, p_ConfirmId, new string[]{});
		}

		public static CMessageResultConfirm ConfirmSync(object p_Sender, uint p_ConfirmId, CObservedTerminator p_Terminator){
			// This overload uses a different CPopupConfirm constructor, which takes the terminator
			// instead of a text and substitutions.
			CPopupConfirm popupConfirm = new CPopupConfirm(p_Sender, p_ConfirmId, p_Terminator);

			SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(popupConfirm);
			sync.Synchronize();

			CMessageResult result = sync.Result;

			return (CMessageResultConfirm)result;
		}

		public static EResultConfirm AskUserConfirm(object p_Sender) {
			// Only the enum inside the confirm result is returned; the result object itself is
			// dropped.
			CMessageResultConfirm result = ConfirmSync(p_Sender, CPopupId.Confirm_Operation);
			return result.Result;
		}

    public static CMessageResultConfirm ConfirmSync(object p_Sender, uint p_ConfirmId, string[] p_Substitutions) {
			CPopupConfirm popupConfirm = new CPopupConfirm(p_Sender, string.Empty, p_ConfirmId, p_Substitutions);

			SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(popupConfirm);
			sync.Synchronize();

			CMessageResult result = sync.Result;

			return (CMessageResultConfirm)result;
		}

		#endregion

		#region ShowAssistant

		public static void ShowAssistantAlwaysSync(object p_Sender, uint p_AssistantId) {
			CPopupAssistant message = new CPopupAssistant(p_Sender, p_AssistantId);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		public static void ShowAssistantIfEnabledSync(object p_Sender, uint p_AssistantId) {
			// The popup is skipped entirely unless the user's assistant setting is On.
			if (CConfiguration.Instance.UserSettings.Assistant == EAssistant.On) {
				CPopupAssistant message = new CPopupAssistant(p_Sender, p_AssistantId);
				CDispatcher.Instance.SendMessageAsync(message).Synchronize();
			}
		}

		#endregion

		#region ShowAdvice

		public static void ShowAdviceSync(object p_Sender, uint p_AdviceId) {
			CPopupAdvice message = new CPopupAdvice(p_Sender, string.Empty, p_AdviceId);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

    public static void ShowAdviceSync(object p_Sender, uint p_AdviceId, string[] p_Substitutions) {
      CPopupAdvice message = new CPopupAdvice(p_Sender, string.Empty, p_AdviceId,p_Substitutions);
      CDispatcher.Instance.SendMessageAsync(message).Synchronize();
    }

    #endregion

		#region ShowFlash

    public static void ShowFlashSync(object p_Sender, uint p_FlashId) {
			CPopupFlash message = new CPopupFlash(p_Sender, p_FlashId);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		#endregion

		#region AskUser

		public static CMessageResultData AskUserAngle(object p_Sender, uint p_PopupId, double p_DefaultAngle) {

			// Input is validated against the decimal separator from the user settings.
			CNumberValidator validator = new CNumberValidator(CConfiguration.Instance.UserSettings.DecimalSeparator);

			string[] suffixes = new string[]{ CLocalization.Instance.GetLocalizedTurnAngleUnit() };

			System.Globalization.CultureInfo cultureInfo = CLocalization.Instance.GetCultureInfo();
			// The default angle is converted into the user's angle unit and formatted with one
			// decimal in the localization culture, so a converted value of 12.34 becomes "12.3",
			// or "12,3" under a comma-decimal culture.
			string smartValue = CLocalization.Instance.Units.GetLocalizedValue(p_DefaultAngle, CConfiguration.Instance.UserSettings.UnitAngle).ToString("F1", cultureInfo);

            CPopupData message = new CPopupData(p_Sender, p_PopupId, suffixes, smartValue, validator);
			SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(message);
			sync.Synchronize();

			return (CMessageResultData)sync.Result;
		}

		#endregion

		#region ShowBetaVersionWarning

		public static void ShowBetaVersionWarning(object p_Sender) {
			// Unlike the other advice popups, this one passes literal strings instead of an advice
			// id.
			CPopupAdvice message = new CPopupAdvice(p_Sender, null, "TEST VERSION", new string[] { string.Empty }, "NOT FOR DISTRIBUTION", null);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		#endregion

		#region ShowGList

		public static CMessageResultGList ShowGList(object p_Sender, uint p_GListId) {
			CPopupGList message = new CPopupGList(p_Sender, p_GListId);
			SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(message);
			sync.Synchronize();

			return (CMessageResultGList)sync.Result;
		}

		#endregion

		#region Async

		/// <summary>
		/// Worker side of ShowAssistantIfEnabledAsync: the state must be an object array holding
		/// the sender and then a uint id. The setting is checked again here because it may have
		/// changed between queuing and running.
		/// </summary>
		private static void ShowAssistantIfEnabledSync(object p_State) {
			object[] array = (object[])p_State;
			object sender = array[0];
			uint assistantId = (uint)array[1];

			if (CConfiguration.Instance.UserSettings.Assistant == EAssistant.On) {
				ShowAssistantAlwaysSync(sender, assistantId);
			}
		}

		public static void ShowAssistantIfEnabledAsync(object p_Sender, uint p_AssistantId) {
			if (CConfiguration.Instance.UserSettings.Assistant == EAssistant.On) {
				// The id is boxed as a uint, and the worker unboxes it with a uint cast; boxing
				// another numeric type would make that cast throw.
				object[] parameter = new object[] { p_Sender, p_AssistantId };
				ThreadPool.QueueUserWorkItem(new WaitCallback(ShowAssistantIfEnabledSync), parameter);
			}
		}

		/// <summary>
		/// Unpacks the sender-then-id array that ShowAdviceAsync builds and sends a plain advice
		/// popup.
		/// </summary>
		private static void ShowAdviceSync(object p_State) {
			object[] array = (object[])p_State;
			object sender = array[0];
			uint adviceId = (uint)array[1];

			CPopupAdvice message = new CPopupAdvice(sender, string.Empty, adviceId);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		public static void ShowAdviceAsync(IWorkItemQueue p_WorkItemQueue, object p_Sender, uint p_AdviceId) {
			object[] parameter = new object[] { p_Sender, p_AdviceId };
			// p_WorkItemQueue must not be null, because unlike CAppTool there is no thread-pool
			// fallback.
			p_WorkItemQueue.QueueWorkItem("ShowAdvice", new WaitCallback(ShowAdviceSync), parameter);
		}

		/// <summary>
		/// Unpacks the sender-then-id array built by ShowFlashAsync.
		/// </summary>
		private static void ShowFlashSync(object p_State) {
			object[] array = (object[])p_State;
			object sender = array[0];
			uint flashId = (uint)array[1];

			CPopupFlash message = new CPopupFlash(sender, flashId);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		public static void ShowFlashAsync(IWorkItemQueue p_WorkItemQueue, object p_Sender, uint p_FlashId) {
			object[] parameter = new object[] { p_Sender, p_FlashId };
			p_WorkItemQueue.QueueWorkItem("ShowFlash", new WaitCallback(ShowFlashSync), parameter);
		}

		public static void ShowBetaVersionWarningAsync(IWorkItemQueue p_WorkItemQueue, object p_Sender) {
			object parameter = p_Sender;
			// ShowBetaVersionWarning already takes a single object, so it works as the
			// WaitCallback directly and the sender is passed unwrapped.
			p_WorkItemQueue.QueueWorkItem("ShowBetaVersionWarning", new WaitCallback(ShowBetaVersionWarning), parameter);
		}

		#endregion

	}
}
