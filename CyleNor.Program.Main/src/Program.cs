/*
 * Starts the application. A handler for unhandled UI-thread exceptions is attached first, then the
 * subsystem starter is notified of launch and started. Only if that start succeeds is the main
 * form run, and the subsystems are stopped after it closes. If the start fails, the platform is
 * asked to shut down and no form is shown.
 */
using System;
using System.Windows.Forms;
using System.Threading; 
using log4net;
using CyleNor.Core.Platform;
using CyleNor.UserInterface.View;

namespace CyleNor.Program.Main
{
    using Application = System.Windows.Forms.Application;

    static class Program
    {
        #region private static methods

        [STAThread]
        static void Main()
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ApplicationThreadException);
            CSubsystemStarter.NotifyStarter(EStartState.Launch);
            if (CSubsystemStarter.Start())
            {
                CSubsystemStarter.NotifyStarter(EStartState.MainApplication);
                // Blocks until the main form closes, so the stop below runs only afterwards.
                Application.Run(new CFrmMain());
                CSubsystemStarter.Stop();
            }
            else
            {
                Poweroff();
            }
        }

        static void Poweroff()
        {
            IPlatform platform = CPlatformFactory.CreatePlatform(false);
            platform.Shutdown(false);
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs p_EventArgs)
        {
            try
            {
                Exception ex = p_EventArgs.Exception;
                System.Console.WriteLine("Unhandled Exception:\n\n" + ex.Message + "\n\n" + ex.GetType() + "\n\nStack Trace:\n" + ex.StackTrace);

            }
            finally
            {
                // Runs even if building the message throws, so an unhandled UI exception always
                // ends the message loop.
                Application.Exit();
            }
        }

        #endregion
    }
}
