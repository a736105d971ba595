/*
 * Brings up the program's core singletons in a fixed order and tears them down in reverse. Start
 * configures log4net and creates the exception manager with two error tables. It then creates the
 * configuration, license manager, localization, dispatcher and icon factory, reporting each
 * finished stage through NotifyStarter. Start returns false and undoes its first stages when the
 * platform is named Archos5 and the battery is low.
 */
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.GeoModel.Persistence;
using log4net;

namespace CyleNor.Program.Main
{
    class CSubsystemStarter
    {
        #region public static methods

        public static bool Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            NotifyStarter(EStartState.Initialization);
            CExceptionManager.Create();
            CExceptionManager.Instance.RegisterTable(CyleNor.Core.GeoMath.CInternalErrorMessageTable.Instance);
            CExceptionManager.Instance.RegisterTable(CyleNor.GeoModel.Common.CInternalErrorMessageTable.Instance);

            NotifyStarter(EStartState.ExceptionManager);            
            CConfiguration.Create(); 
            // The platform name must match Archos5 exactly. For example, with a power-off level of
            // 10, a battery level of 10 or less aborts start-up.
            if ((CConfiguration.Instance.Platform.Name == "Archos5") &&
                    CConfiguration.Instance.Platform.BatteryLevel <= CConfiguration.Instance.SystemSettings.BatteryPowerOffLevel)
            {
                // Undoes only what has been built so far, in reverse order, before returning
                // false.
                CConfiguration.Delete();
                CExceptionManager.Instance.UnregisterTable(CyleNor.GeoModel.Common.CInternalErrorMessageTable.Instance);
                CExceptionManager.Instance.UnregisterTable(CyleNor.Core.GeoMath.CInternalErrorMessageTable.Instance);
                CExceptionManager.Delete();
                return false;
            } 
     
            NotifyStarter(EStartState.Configuration);
            CLicenseManager.Create();
            NotifyStarter(EStartState.LicenseManager);
            CLocalization.Create();
            // Localization must exist before this line, because the user settings receive its
            // language list.
            CConfiguration.Instance.UserSettings.SetLanguages(CLocalization.Instance.Languages);
            NotifyStarter(EStartState.LocalizationManager);
            CDispatcher.Create();
            NotifyStarter(EStartState.Messaging);
            CIconImageFactory.Create();

           return true;
        }

        public static void Stop()
        {
            // Deletes subsystems in the reverse order of their creation in Start.
            CIconImageFactory.Delete();
            CDispatcher.Delete();  
            CLocalization.Delete();
            CLicenseManager.Delete();
            CConfiguration.Delete();
            // The tables are unregistered in reverse order of registration and before their
            // manager is deleted.
            CExceptionManager.Instance.UnregisterTable(CyleNor.GeoModel.Common.CInternalErrorMessageTable.Instance);
            CExceptionManager.Instance.UnregisterTable(CyleNor.Core.GeoMath.CInternalErrorMessageTable.Instance);
            CExceptionManager.Delete();
        }

        /// <summary>
        /// The null check covers calls made before the configuration is created, such as the
        /// Initialization stage. Stages are not passed on when running on Mono.
        /// </summary>
        public static void NotifyStarter(EStartState p_State)
        {
            if (CConfiguration.Instance != null)
            {
                if (CConfiguration.Instance.Platform.IsMono == false)
                {
                    CConfiguration.Instance.Platform.SetState(p_State);
                }
            }
        }

        #endregion
    }
}
