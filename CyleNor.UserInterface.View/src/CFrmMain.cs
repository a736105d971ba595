/*
 * Hosts the main panel as the top-level window and routes dispatcher messages to it. Messages from
 * worker threads are marshalled with a blocking Invoke onto the UI thread. There, popup messages
 * become modeless CFrmPopUp windows, each registered in _OpenPopups with the SyncObject its sender
 * waits on, and all other messages go to the panel, whose result is signalled at once. A popup's
 * waiter is released only when ClosePopup or CloseAllPopups signals that SyncObject. Closing is a
 * two-pass handshake: the first OnClosing cancels and asks the controller to confirm, and
 * ExitInstanceCallback records the answer and calls Close again.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using log4net;

using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Imaging;
using CyleNor.Core.Platform;

using CyleNor.Application.MainController;
using CyleNor.Application.Common;

using CyleNor.UserInterface.Controls;



namespace CyleNor.UserInterface.View
{
	/// <summary>
	/// Summary description for CFrmMain.
	/// </summary>
	
	/// PRQA S 4040 EOF	// Allow explicit classification of form.
	public sealed class CFrmMain : Form, Common.IView
	{
		/// <summary>
		/// Chosen in the constructor by platform. It owns the controller returned by GetController
		/// and receives every message that is neither a popup nor a quit.
		/// </summary>
		private readonly CPnlMain _MainPanel;
		/// <summary>
		/// Maps each open popup to the SyncObject its sender is blocked on. Entries are added in
		/// OnPopupMessage and removed only after their result has been signalled, so a waiter is
		/// released when its popup closes.
		/// </summary>
		private readonly Dictionary<Common.IFrmPopup, SyncObject<CMessageResult>> _OpenPopups;
		private readonly ILog _Logger;
		/// <summary>
		/// Set by ExitInstanceCallback or by a low battery level. While it is false, OnClosing
		/// cancels the close and asks for confirmation instead.
		/// </summary>
		private bool _ExitConfirmed;

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Default .ctor put under methods that should not be altered manually
		/// </summary>
		public CFrmMain()
		{
			_Logger = LogManager.GetLogger(EPackages.Application.ToString());
			_OpenPopups = new Dictionary<Common.IFrmPopup, SyncObject<CMessageResult>>();

			// The subscription is made only when a dispatcher exists; without one this form
			// receives no dispatched messages.
			if (CDispatcher.Instance != null)
			{
				CDispatcher.Instance.MessageSend += OnMessageAsync;
			}
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Rectangle screenSize = Screen.PrimaryScreen.Bounds;
			int formWidth = screenSize.Width;
			int formHeight = Screen.PrimaryScreen.Bounds.Height;
			
			// On this named platform the form is borderless, maximised and placed at the origin.
			// Its client area follows the fixed-layout panel instead of the scaled base size used
			// on other platforms.
			if (CConfiguration.Instance.Platform.Name == "Archos5")
			{
				Top = 0;
				Left = 0;
				Width = formWidth + 40;
				Height = formHeight;
				FormBorderStyle = FormBorderStyle.None;
				StartPosition = FormStartPosition.Manual;
				WindowState = FormWindowState.Maximized;
				_MainPanel = new CPnlMainWVGAlandscapeND {Dock = DockStyle.Fill};
				ClientSize = new Size(_MainPanel.Width, _MainPanel.Height);
			}
			else
			{
				_MainPanel = new CPnlMainResizeable {Dock = DockStyle.Fill};

				if (CConfiguration.Instance != null && CConfiguration.Instance.SystemSettings.BorderlessMainForm)
				{
					FormBorderStyle = FormBorderStyle.None;
				}
				else
				{
					FormBorderStyle = FormBorderStyle.Sizable;
				}

				// Measured after InitializeComponent and the border style have been applied.
				// borderPadding is the total horizontal frame width, and frameStylePadding is the
				// extra vertical height of the caption beyond that frame. Both are zero for a
				// borderless form.
				int borderPadding = Width - ClientSize.Width;
				int frameStylePadding = Height - ClientSize.Height - borderPadding;

				MaximizeBox = true;

				// A factor of 1.5 gives a 1200x720 client area, and a factor of 1 keeps the base
				// 800x480.
				float scalingFactor = CConfiguration.Instance != null ? CConfiguration.Instance.Platform.GetDisplayScalingFactor() : 1f;
				int cFrmMainWidth = (int)(800f * scalingFactor);
				int cFrmMainHeight = (int)(480f * scalingFactor);

				ClientSize = new Size(cFrmMainWidth, cFrmMainHeight);
				// Adds the frame back so that the client area cannot shrink below the scaled base
				// size. For example, with an 8-pixel frame, a 23-pixel caption excess and a factor
				// of 1, the minimum size is 808x511.
				MinimumSize = new Size(cFrmMainWidth + borderPadding, cFrmMainHeight + borderPadding + frameStylePadding);
			}

			Controls.Add(_MainPanel);
		}

		#endregion

		#region IView Methods

		/// <summary>
		/// Called when the localization changes.
		/// </summary>
		public void OnLocalizationChanged()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Creates the ApplicationController.
		/// </summary>
		public void CreateController()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the corresponding controller
		/// </summary>
		/// <returns></returns>
		public IViewController GetController()
		{
			// The controller belongs to the main panel; callers in this form cast it to
			// CMainController.
			return _MainPanel == null ? null : _MainPanel.GetController();
		}

		/// <summary>
		/// Activate the view.
		/// </summary>
		/// <param name="p_MeasurementApplicationChanged">true, if the application is changed</param>
		public void ActivateView(bool p_MeasurementApplicationChanged)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Deactivates the view.
		/// </summary>
		public void DeactivateView()
		{
			throw new NotSupportedException();
		}

		#endregion

		#region CFrmMain Overrides

		/// <summary>
		/// Confirms the exit and shuts the application down before the form closes.
		/// </summary>
		/// <param name="p_EventArgs">The cancel event arguments.</param>
		protected override void OnClosing(CancelEventArgs p_EventArgs)
		{
			_Logger.Info("MainForm closing");

            // Below the configured power-off battery level the confirmation is skipped and the
            // close proceeds in this pass.
            if(CConfiguration.Instance.Platform.BatteryLevel < CConfiguration.Instance.SystemSettings.BatteryPowerOffLevel)
            {
                _ExitConfirmed = true;
            }

			CMainController controller = (CMainController)GetController();

			// First pass: the close is cancelled and the controller is asked to confirm. Its
			// answer arrives in ExitInstanceCallback, which calls Close again when the exit is
			// wanted.
			if (!_ExitConfirmed && controller != null)
			{
				controller.ConfirmBeforeExit(ExitInstanceCallback);
				p_EventArgs.Cancel = true;
				return;
			}

			// Without a controller there is nothing to tear down, so the platform is shut down and
			// the close is allowed.
			if (controller == null)
			{
				CConfiguration.Instance.Platform.Shutdown(false);
				p_EventArgs.Cancel = false;
				base.OnClosing(p_EventArgs);
				return;
			}

			_MainPanel.CloseApplicationView();
		    
			// The panel is deactivated and the close completed only when the controller agrees;
			// otherwise the form stays open.
			if (controller.TryExitInstance(ExitInstanceCallback))
			{
				p_EventArgs.Cancel = false;
				_MainPanel.DeactivateView();
				base.OnClosing(p_EventArgs);
			}
			else
			{
				p_EventArgs.Cancel = true;
			}
		}
		#endregion

		/// <summary>
		/// Serves as both the confirmation callback and the exit callback. A boolean true state
		/// means "ask again": it leaves _ExitConfirmed false and does nothing. A false state
		/// confirms the exit and closes. A non-boolean state closes without changing the flag, so
		/// OnClosing asks again unless the flag is already set. Calls from other threads are
		/// re-posted with BeginInvoke so that Close runs on the UI thread.
		/// </summary>
		private void ExitInstanceCallback(object p_State, Boolean p_IsTimeout)
        {
			bool askForExit = false;

            if(p_State is Boolean)
			{
                askForExit = (bool)p_State;
				_ExitConfirmed = !askForExit;
			}

			if (!askForExit)
			{
				if (InvokeRequired)
				{
					BeginInvoke(new WaitOrTimerCallback(ExitInstanceCallback), new object[] { p_State, p_IsTimeout });
				}
				else
				{
					Close();
				}
			}
        }

		/// <summary>
		/// Releases every waiting sender with a null result before closing each popup, so no
		/// dispatcher thread stays blocked. A failing signal is only logged, and the popup is still
		/// closed. Only the main form needs re-enabling afterwards, because every popup parent has
		/// been closed.
		/// </summary>
		private void CloseAllPopups()
		{
			const string LogSignalFailed = "Signalling comletion on an open popup failed";
			
			foreach (CFrmPopUp popUp in _OpenPopups.Keys)
			{
				SyncObject<CMessageResult> resultSyncObj;
				if (_OpenPopups.TryGetValue(popUp, out resultSyncObj))
				{
					try
					{
						resultSyncObj.SignalCompletion(null);
					}
					catch (Exception exception)
					{
						_Logger.Error(LogSignalFailed, exception);
					}
				}

				popUp.Close();
				popUp.Dispose();
			}

			_OpenPopups.Clear();
			Enabled = true;
		}

		/// <summary>
		/// Closes the given popup form correctly.
		/// </summary>
		/// <param name="p_Popup">The popup form.</param>
		/// <param name="p_Result">The popup result.</param>
		public void ClosePopup(CFrmPopUp p_Popup, CMessageResult p_Result)
		{
			SyncObject<CMessageResult> resultSyncObj;
			// The waiting sender receives p_Result here. A popup that is not registered skips this
			// step and is still closed.
			if (_OpenPopups.TryGetValue(p_Popup, out resultSyncObj))
			{
				resultSyncObj.SignalCompletion(p_Result);
				_OpenPopups.Remove(p_Popup);
			}

			// Enable parent window if last opened popup has been closed
			if (GetOpenChildCount(p_Popup.ParentPopupForm) == 0)
			{
				p_Popup.ParentPopupForm.Enabled = true;
			}

			p_Popup.Close();
			p_Popup.Dispose();
			p_Popup = null;

			CConfiguration.Instance.Platform.OpenLiveWindow();
		}

		/// <summary>
		/// Counts the registered popups whose parent is p_Form by a linear scan over the open
		/// popups.
		/// </summary>
		private int GetOpenChildCount(Form p_Form)
		{
			int counter = 0;
			foreach (CFrmPopUp openForm in _OpenPopups.Keys)
			{
				if (openForm.ParentPopupForm == p_Form)
				{
					counter++;
				}
			}
			return counter;
		}

		/// <summary>
		/// Method is called from other threads.
		/// On the same thread it should be called as OnMessage.        
		/// </summary>
		/// <param name="p_Message"></param>
		public CMessageResult OnMessage(CDispatcherMessage p_Message)
		{
			CMessageResult result = null;
			CQuitSkywalkerMessage quitMsg = p_Message as CQuitSkywalkerMessage;

			// A quit message is handled here and never reaches the panel, so the returned result
			// stays null.
			if (quitMsg != null)
			{
				IntPtr h = Handle; // make sure a window handle exists in order to bypass Control.Invoke and Control.BeginInvoke deadlocks 
                // Stored before either branch, so both shutdown paths see whether the device
                // should power off.
                CConfiguration.Instance.PowerOffOnShutdown = quitMsg.PowerOff;

				_Logger.Info(string.Format("Quit sent from {0}", quitMsg.Sender));
				
				// A forced quit bypasses OnClosing: popups are released, statistics are saved and
				// the platform is shut down directly, without confirmation.
				if (quitMsg.Force)
				{
					_Logger.Warn("Forced shut down!");
					CloseAllPopups();
                    _Logger.Info("Save statistics");
                    CConfiguration.Instance.Statistics.Save();
                    CConfiguration.Instance.Platform.Shutdown(false);
				}
				else
				{
					// A normal quit goes through OnClosing and its confirmation handshake.
					Close();
				}			
			}
			else if (_MainPanel != null)
			{
				result = _MainPanel.OnMessage(p_Message);
			}
			return result;
		}

		/// <summary>
		/// Unlike other messages, the result SyncObject is not signalled here. It is stored with
		/// the new popup and signalled when that popup closes.
		/// </summary>
		private void OnPopupMessage(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_ResultSyncObj)
		{
			CMessagePopup popupMessage = p_Message as CMessagePopup;
			
			if (popupMessage != null)
			{
				// Without an explicit parent, the main form is the one disabled. This makes the
				// popup modal in effect even though Show returns at once.
				Form parentForm = popupMessage.ParentForm ?? this;
				string localizedCaption = String.Empty ;
				if(! String.IsNullOrEmpty(popupMessage.Caption))
				{
					localizedCaption = CLocalization.Instance.GetLocalizedText(popupMessage.Caption, popupMessage.CaptionSubstitutions);
				}
				CPnlPopUp popupPanel = GetPopupPanel(popupMessage, localizedCaption);

				if (popupPanel != null)
				{
					// Make sure that the progress bar is only topmost if it does not lead to an unwanted focus change.
					if ((WindowState == FormWindowState.Minimized) && (!(popupPanel is CPnlPopupProgress)))
					{
						WindowState = FormWindowState.Normal;
					}

					CFrmPopUp popUpForm = new CFrmPopUp(popupPanel, this, parentForm);
					_OpenPopups.Add(popUpForm, p_ResultSyncObj);
					// Disabled before Show so that no input reaches the parent; ClosePopup
					// re-enables it when its last child closes.
					parentForm.Enabled = false;					
					popUpForm.Show();
					if (CConfiguration.Instance.Platform.IsMono)
					{
						popUpForm.TopMost = true;
					}
				}
			}
		}

		/// <summary>
		/// Signature used to marshal ProcessMessageSync through Control.Invoke.
		/// </summary>
		private delegate void ProcessMessageSyncHandler(CDispatcherMessage p_Message,
		                                                SyncObject<CMessageResult> p_ResultSyncObj, SyncObject p_EndInvoke);

		/// <summary>
		/// Runs on the UI thread. p_EndInvoke is signalled after handling when it is given; both
		/// callers in this form pass null.
		/// </summary>
		private void ProcessMessageSync(
			CDispatcherMessage p_Message, SyncObject<CMessageResult> p_ResultSyncObj, SyncObject p_EndInvoke)
		{
		    if (p_Message is CMessagePopup)
			{
				_Logger.Info("Message = PopupMessage");
				OnPopupMessage(p_Message, p_ResultSyncObj);
			}
			else
			{
				_Logger.Info("Message = " + p_Message);

				CMessageResult result = OnMessage(p_Message);
				p_ResultSyncObj.SignalCompletion(result);
			}

			if (p_EndInvoke != null)
			{
				p_EndInvoke.SignalCompletion();
			}
		}

		/// <summary>
		/// Invoke blocks the dispatcher thread until ProcessMessageSync has run on the UI thread.
		/// Messages are dropped while the controller is shutting down.
		/// </summary>
		private void ProcessMessageAsync(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_ResultSyncObj)
		{
			if (!((CMainController) GetController()).ShuttingDown)
			{
				Invoke(new ProcessMessageSyncHandler(ProcessMessageSync), p_Message, p_ResultSyncObj, null);
			}
		}

		/// <summary>
		/// Asynchronous version of OnMessage.
		/// </summary>
		/// <param name="p_Message"></param>
		/// <param name="p_ResultSyncObj"></param>
		public void OnMessageAsync(
			CDispatcherMessage p_Message, SyncObject<CMessageResult> p_ResultSyncObj)
		{
			if (InvokeRequired)
			{
				ProcessMessageAsync(p_Message, p_ResultSyncObj);
			}
			else // the current thread is the current view's thread -> run the handler synchronously
			{
				ProcessMessageSync(p_Message, p_ResultSyncObj, null);
			}
		}

		/// <summary>
		/// Raised by the Load event wired in InitializeComponent. It activates the panel and then
		/// reports readiness to the platform; on Mono it deletes the sync file instead and does not
		/// set the ready state.
		/// </summary>
		private void OnCFrmMainLoad(object p_Sender, EventArgs p_EventArgs)
		{
			_MainPanel.ActivateView(false);

			IPlatform platform = CConfiguration.Instance.Platform;
			if (platform.IsMono)
			{
				platform.DeleteSyncFile();
				return;
			}

			platform.SetState(EStartState.Completed);
		}

		/// <summary>
		/// Maps the message type to its panel by testing types in sequence, so the first matching
		/// test wins. Unknown types return null, and then no popup is shown.
		/// </summary>
		private CPnlPopUp GetPopupPanel(CMessagePopup p_PopupMessage, string p_LocalizedCaption)
		{
			CPopupError errorMessage = p_PopupMessage as CPopupError;

			if (errorMessage != null)
			{
				return new CPnlPopUpError(
					p_LocalizedCaption, errorMessage.ErrorID, errorMessage.AdditionalText);
			}
		    else if (p_PopupMessage is CPopupAdvice)
			{
				CPopupAdvice advice = (CPopupAdvice)p_PopupMessage;

				// A nonzero id selects localized advice text by id; zero falls back to the
				// message's own text and image.
				if (advice.AdviceId != 0)
				{
					return new CPnlPopUpAdvice(p_LocalizedCaption, advice.AdviceId, advice.Substitutions);
				}
				
				string localizedContent = CLocalization.Instance.GetLocalizedText(advice.AdviceText);
				Image image = advice.AdviceImage;
				return new CPnlPopUpAdvice(p_LocalizedCaption, localizedContent, image);
			}
		    else if (p_PopupMessage is CPopupAssistant)
			{
				CPopupAssistant assistant = (CPopupAssistant) p_PopupMessage;

				if (assistant.AssistantId != 0)
				{
					return new CPnlPopupAssistant(assistant.AssistantId);
				}

				string image = assistant.AssistantImageFileName;
				return new CPnlPopupAssistant(p_LocalizedCaption, image);
			}
		    else if (p_PopupMessage is CPopupFlash)
			{
                // Display time in seconds for the flash panel, whose timer starts before the popup
                // is even shown.
                const int flashTime = 2; /* sec */
				CPopupFlash flashMessage = (CPopupFlash) p_PopupMessage;
				string text = CLocalization.Instance.GetLocalizedFlashText(flashMessage.FlashId);
				CPnlPopupFlash cPnlPopupFlash = new CPnlPopupFlash(text, flashMessage.FlashId, flashTime);
                cPnlPopupFlash.StartTimer();
                return cPnlPopupFlash;
			}
		    else if (p_PopupMessage is CPopupConfirm)
			{
				CPopupConfirm confirmation = (CPopupConfirm)p_PopupMessage;
				return new CPnlPopupConfirm(p_LocalizedCaption, confirmation.ConfirmId, confirmation.Picture, confirmation.Substitutions, p_PopupMessage.Terminator);
			}
		    else if (p_PopupMessage is CPopupData)
			{
				CPopupData data = (CPopupData)p_PopupMessage;

				// With a nonzero id, QwertyKeyboard selects free text entry. Otherwise a null
				// default text selects the numeric default with its value type, and a non-null one
				// selects the text default. A zero id uses the message's own text and description.
				if (data.DataID != 0)
				{
					if (data.QwertyKeyboard)
					{
						return new CPnlPopupTextData(p_LocalizedCaption, data.DataID , data.Substitutions , data.DefaultTextValue , data.Validator);
					}

					if (data.DefaultTextValue == null)
					{
						return new CPnlPopupData(p_LocalizedCaption, data.DataID , data.Substitutions , data.DefaultNumber , data.DefaultNumberType , data.Validator);
					}

					return new CPnlPopupData(p_LocalizedCaption, data.DataID , data.Substitutions , data.DefaultTextValue , data.Validator);
				}
				
				return new CPnlPopupData(p_LocalizedCaption, data.MessageText, data.Description, data.DefaultTextValue);
			}
		    else if (p_PopupMessage is CPopupCalculator)
		    {
		        CPopupCalculator calculator = (CPopupCalculator) p_PopupMessage;
		        return new CPnlPopupCalculator(p_LocalizedCaption, calculator.DefaultValue);
		    }
		    else if (p_PopupMessage is CPopupSlider)
			{
				CPopupSlider slider = (CPopupSlider) p_PopupMessage;

				// Without tagged values the slider spans Min to Max. With tagged values, a
				// positive SliderId selects the id-based panel and any other id selects the
				// caption-based one.
				if (slider.TaggedValues == null)
				{
					return new PnlPopUpSlider(p_LocalizedCaption, slider.MessageText, slider.Default,
						slider.Min, slider.Max, slider.MinIcon, slider.MaxIcon);
				}
			
				if (slider.SliderId > 0)
				{
					return new PnlPopUpSlider(slider.SliderId, slider.Default, slider.TaggedValues);
				}
					
				return new PnlPopUpSlider(p_LocalizedCaption, string.Empty, slider.Default, slider.TaggedValues, slider.MinIcon, slider.MaxIcon);
			}
		    else if (p_PopupMessage is CPopupMenu)
		    {
		        CMenu menu = ((CPopupMenu) p_PopupMessage).Menu;
		        return new CPnlPopUpList(p_LocalizedCaption, menu);
		    }
		    else if (p_PopupMessage is CPopupGList)
			{
				CPopupGList listPopupMessage = (CPopupGList) p_PopupMessage;
				return new CPnlPopUpGList(listPopupMessage.GListID);
			}
		    else if (p_PopupMessage is CPopupProgress)
			{
				CObservedProgress progress = ((CPopupProgress) p_PopupMessage).ObservedProgress;
				return new CPnlPopupProgress(p_LocalizedCaption, progress);
		    }
            else if (p_PopupMessage is CPopupMessageSaveInProject)
		    {
		        // The project selector is rooted at the controller's project folder.
		        return new CPnlPopupProjectSelector(p_LocalizedCaption, ((CMainController)GetController()).ProjectRootFolder);
		    }
            else if (p_PopupMessage is CMessagePopupErrorReport)
		    {
		        CMessagePopupErrorReport errorReport = (CMessagePopupErrorReport) p_PopupMessage;
        		return new CPnlPopupErrorReport(p_LocalizedCaption, errorReport.ErrorFolder);
		    }
            else if (p_PopupMessage is CPopupSecurePointSelector)
            {
                CPopupSecurePointSelector spSelector = (CPopupSecurePointSelector)p_PopupMessage;
                return new CPnlPopupSecurePoints(p_LocalizedCaption, spSelector.SecurePointFolder, spSelector.LocateSP, p_PopupMessage.Terminator);
            }
            else if (p_PopupMessage is CPopupImportSelector)
            {
                CPopupImportSelector importSelector = (CPopupImportSelector)p_PopupMessage;
                return new CPnlPopupImport(p_LocalizedCaption, importSelector.ImportFolder);
            }
            else if (p_PopupMessage is CPopupFotoViewer)
            {
                CPopupFotoViewer fotoViewer = (CPopupFotoViewer)p_PopupMessage;
                return new CPnlPopupFotoViewer(p_LocalizedCaption, fotoViewer.Foto);
            }

            return null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(CFrmMain));
			SuspendLayout();
			// 
			// CFrmMain
			// 
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new System.Drawing.Size(591, 368);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			Name = "CFrmMain";
			Text = "3D Disto";
			Load += OnCFrmMainLoad;
			ResumeLayout(false);

		}

		#endregion

	
	}
}
