using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.Disto.UserInterface;
using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;
using CyleNor.UserInterface.View;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The program start (CyleNor.Program.Main) as Main joins it: CSubsystemStarter.Start, the main window CFrmMain
    /// with its main panel, the startup setup panels, the main controller's start and the DISTO view; then the window
    /// closes as the user closes it (the quit confirm answered yes) and the subsystems stop. WinForms: run under
    /// xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ProgramStartTests
    {
        private static readonly Type _Starter = Type.GetType("CyleNor.Program.Main.CSubsystemStarter, CyleNor.Program.Main", true);

        /// <summary>Lets the window handle its messages until the condition holds (20 s at most).</summary>
        private static void PumpUntil(Func<bool> p_Condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!p_Condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void TheProgramOpensTheMainWindowWithTheDistoViewAndClosesAgain()
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True((bool)_Starter.GetMethod("Start").Invoke(null, null));
            MemoryAppender log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            try
            {
                CConfiguration.Instance.SystemSettings.CheckTouchScreen = false;
                using (CFrmMain form = new CFrmMain())
                {
                    form.Show();
                    Control mainPanel = form.Controls[0];
                    Type mainType = mainPanel.GetType().BaseType;
                    Control setup = (Control)mainType.GetProperty("SetupPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainPanel);
                    MethodInfo next = setup.GetType().GetMethod("NextSetupPanel");
                    Assert.True(setup.Visible);

                    // settings, then "no sensor": the setup ends, the main controller starts and shows DISTO's view
                    next.Invoke(setup, new object[] { 0 });
                    next.Invoke(setup, new object[] { 0 });
                    CMainController controller = (CMainController)form.GetController();
                    PumpUntil(() => mainPanel.Controls.OfType<CDistoAppViewND>().Any(v => v.GetType() == typeof(CDistoAppViewND) && v.Visible));
                    Assert.False(setup.Visible);
                    Assert.Equal("DISTO", controller.CurrentApplication.ApplicationID);

                    // the start's work item has run without an error (it reads the VIEWFINDER's controller)
                    ManualResetEvent started = new ManualResetEvent(false);
                    controller.WorkItemQueue.QueueWorkItem("test", p_State => started.Set(), null);
                    PumpUntil(() => started.WaitOne(0));
                    Assert.DoesNotContain(log.GetEvents(), e => e.Level >= Level.Error);

                    // closing asks first; yes closes the window
                    form.Close();
                    Assert.True(form.Visible);
                    PumpUntil(() => System.Windows.Forms.Application.OpenForms.OfType<CFrmPopUp>().Any());
                    CFrmPopUp confirm = System.Windows.Forms.Application.OpenForms.OfType<CFrmPopUp>().Single();
                    ((Button)confirm.Controls.Find("popups.button.yes", true)[0]).PerformClick();
                    PumpUntil(() => form.IsDisposed || !form.Visible);
                    Assert.True(controller.ShuttingDown);
                }
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(log);
                _Starter.GetMethod("Stop").Invoke(null, null);
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }
    }
}
