using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Application.Viewfinder.UserInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.View;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The main window (CyleNor.UserInterface.View): it shows a confirm in a popup window that answers what the popup
    /// data offers, the main panel steps through the startup setup panels of startupSetup.xml and makes the
    /// application views by name from the bin folder. WinForms: run under xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ViewTests
    {
        /// <summary>
        /// A confirm sent as a controller sends it: the main window shows it in a popup window, the user presses the
        /// button (with none the sender's terminator fires) and the sender gets the answer.
        /// </summary>
        private static EResultConfirm Answer(uint p_ConfirmId, string p_ButtonName)
        {
            CObservedTerminator terminator = new CObservedTerminator();
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(new CPopupConfirm(null, p_ConfirmId, terminator));
            CFrmPopUp popup = System.Windows.Forms.Application.OpenForms.OfType<CFrmPopUp>().Single();
            if (p_ButtonName != null)
            {
                Press(popup, p_ButtonName);
            }
            else
            {
                // yes/no: no OK button
                Assert.Empty(popup.Controls.Find("popups.button.ok", true));
                terminator.NotifyCompleted();
            }
            return ((CMessageResultConfirm)result.Synchronize(1000)).Result;
        }

        [Fact]
        public void ConfirmPopupOffersAndAnswersTheChoicesOfThePopupData()
        {
            using (new CTestEnvironment(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.LicenseManager
                | ETestSetup.Localization | ETestSetup.Dispatcher | ETestSetup.InBin))
            using (CFrmMain form = new CFrmMain())
            {
                form.Show();
                // the shipped popup data: close-area offers yes/no, cancel-area ok/cancel
                Assert.Equal(EResultConfirm.eYes, Answer(CPopupId.Confirm_CloseArea, "popups.button.yes"));
                Assert.Equal(EResultConfirm.eNo, Answer(CPopupId.Confirm_CloseArea, "popups.button.no"));
                Assert.Equal(EResultConfirm.eOk, Answer(CPopupId.Confirm_CancelArea, "popups.button.ok"));
                Assert.Equal(EResultConfirm.eCancel, Answer(CPopupId.Confirm_CancelArea, "popups.button.cancel"));
                // a terminated confirm answers eCancel
                Assert.Equal(EResultConfirm.eCancel, Answer(CPopupId.Confirm_CloseArea, null));
            }
        }

        [Fact]
        public void MainPanelStepsThroughTheStartupPanelsAndMakesViewsByName()
        {
            using (new CTestEnvironment(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.LicenseManager
                | ETestSetup.Localization | ETestSetup.Dispatcher | ETestSetup.InBin))
            {
                CConfiguration.Instance.SystemSettings.CheckTouchScreen = false;

                // the main panel and its parts are internal to the view assembly
                Assembly view = typeof(CFrmPopUp).Assembly;
                Control mainPanel = (Control)Activator.CreateInstance(view.GetType("CyleNor.UserInterface.View.CPnlMainResizeable"), true);
                try
                {
                    Type mainType = view.GetType("CyleNor.UserInterface.View.CPnlMain");
                    Control setup = (Control)mainType.GetProperty("SetupPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainPanel);
                    Panel upper = (Panel)setup.GetType().GetProperty("UpperPnl").GetValue(setup);
                    MethodInfo next = setup.GetType().GetMethod("NextSetupPanel");

                    // startupSetup.xml: settings, touch screen check (left out: not asked for), connection
                    Assert.Equal(2, upper.Controls.Count);
                    Control first = upper.Controls.Find("CPnlStartupSetup0", false)[0];
                    Control connection = upper.Controls.Find("CPnlStartupSetup1", false)[0];
                    Assert.True(first.Visible);
                    Assert.False(connection.Visible);

                    // the next button (ClosePanel) steps to the connection panel
                    next.Invoke(setup, new object[] { 0 });
                    Assert.False(first.Visible);
                    Assert.True(connection.Visible);
                    Assert.True(setup.Visible);

                    // "no sensor" closes the last panel: the setup ends and hides, and the main controller
                    // starts up: it loads the temporary project and reports the measurement file
                    ManualResetEvent started = new ManualResetEvent(false);
                    CDispatcher.Instance.MessageSend += (p_Message, p_Result) =>
                    {
                        if (p_Message is CMessageMeasurementFileChanged)
                        {
                            started.Set();
                        }
                        p_Result.SignalCompletion(null);
                    };
                    next.Invoke(setup, new object[] { 0 });
                    Assert.False(setup.Visible);
                    Assert.True(started.WaitOne(20000));
                    CMainController mainController = (CMainController)((IView)mainPanel).GetController();
                    Drain(mainController.WorkItemQueue);

                    // VIEWFINDER's view is made from CyleNor.Application.Viewfinder.UserInterface.dll in
                    // the bin folder, put on the main panel, and its controller goes to the main controller
                    object factory = mainType.GetField("_ApplicationViews", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainPanel);
                    MethodInfo getBox = factory.GetType().GetMethod("GetApplicationBox");
                    IApplicationView viewfinder = (IApplicationView)getBox.Invoke(factory, new object[] { "VIEWFINDER" });
                    // the main panel casts it to the class it references itself
                    Assert.IsType<CViewfinderAppView>(viewfinder);
                    Assert.Same(mainPanel, ((Control)viewfinder).Parent);
                    Assert.Same(viewfinder, getBox.Invoke(factory, new object[] { "VIEWFINDER" }));
                    Assert.Same(viewfinder.GetController(), mainController.GetViewfinderController());
                }
                finally
                {
                    mainPanel.Dispose();
                }
            }
        }
    }
}
