using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Application.Viewfinder.UserInterface;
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
    /// The main window's parts (014): the confirm popup answers what the popup data offers, the main
    /// panel steps through the startup setup panels of startupSetup.xml and makes the application
    /// views by name from the bin folder. WinForms: run under xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ViewTests
    {
        /// <summary>The popup form a panel closes through; it keeps the result.</summary>
        private class CPopupHost : Form, IFrmPopup
        {
            public CMessageResult Result;

            public void CloseAndSignal(CMessageResult p_Result)
            {
                Result = p_Result;
            }
        }

        private static EResultConfirm Answer(uint p_ConfirmId, string p_ButtonName)
        {
            using (CPopupHost host = new CPopupHost())
            {
                CPnlPopupConfirm popup = new CPnlPopupConfirm("caption", p_ConfirmId, null, null, null);
                host.Controls.Add(popup);
                host.Show();
                Press(popup, p_ButtonName);
                return ((CMessageResultConfirm)host.Result).Result;
            }
        }

        [Fact]
        public void ConfirmPopupOffersAndAnswersTheChoicesOfThePopupData()
        {
            // a copy of the popup tables in which close-area (3210) offers yes/no (eYes|eNo = 12)
            // and cancel-area (3211) ok/cancel (eOk|eCancel = 130)
            using (CTestEnvironment environment = new CTestEnvironment(ETestSetup.Configuration | ETestSetup.InTempFolder))
            {
                File.WriteAllText(Path.Combine(environment.Folder, "popups", "Confirm.csv"),
                                  "3210;popups.3210.confirm;;;12\n3211;popups.3211.confirm;;;130\n");
                CLocalization.Create();
                try
                {
                    // yes/no: no OK button; yes answers eYes, no eNo
                    using (CPopupHost host = new CPopupHost())
                    {
                        CPnlPopupConfirm popup = new CPnlPopupConfirm("caption", 3210, null, null, null);
                        host.Controls.Add(popup);
                        Assert.Empty(popup.Controls.Find("popups.button.ok", true));
                        Assert.Single(popup.Controls.Find("popups.button.no", true));
                    }
                    Assert.Equal(EResultConfirm.eYes, Answer(3210, "popups.button.yes"));
                    Assert.Equal(EResultConfirm.eNo, Answer(3210, "popups.button.no"));

                    // ok/cancel: ok answers eOk, cancel eCancel
                    Assert.Equal(EResultConfirm.eOk, Answer(3211, "popups.button.ok"));
                    Assert.Equal(EResultConfirm.eCancel, Answer(3211, "popups.button.cancel"));

                    // a terminated confirm answers eCancel
                    using (CPopupHost host = new CPopupHost())
                    {
                        CObservedTerminator terminator = new CObservedTerminator();
                        CPnlPopupConfirm popup = new CPnlPopupConfirm("caption", 3210, null, null, terminator);
                        host.Controls.Add(popup);
                        host.Show();
                        terminator.NotifyCompleted();
                        Assert.Equal(EResultConfirm.eCancel, ((CMessageResultConfirm)host.Result).Result);
                    }
                }
                finally
                {
                    CLocalization.Delete();
                }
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
