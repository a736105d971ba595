/*
 * Static helpers that check for, mount and unmount a memory stick through IPlatform, with popups
 * for the user. TryMountMassStorage first calls CheckMassStorageAvailability, which reads
 * HasMemoryStick between ShowBusy and HideBusy. It then mounts the stick and checks that the
 * import/export directory exists. The busy popup's state lives in two static fields that ShowBusy
 * sets and HideBusy uses, so the two calls must run as a pair, ShowBusy first.
 */
namespace CyleNor.Core.Platform
{
    using System;
    using System.IO;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Messaging;

    public class CMassStorageHelper
    {
        /// <summary>
        /// Set by ShowBusy and used by HideBusy; they are only valid between those two calls.
        /// </summary>
        static CObservedProgress _Progress;
        static SyncObject<CMessageResult> _ProgressSyncObj;

        /// <summary>
        /// Returns true only when a stick is present, mounting throws nothing and the import/export
        /// directory exists. Every other path shows a popup and returns false.
        /// </summary>
        public static bool TryMountMassStorage(IPlatform p_Platform)
        {
            bool accessibleMassStorage = false;            
            bool massStorageDeviceFound = CheckMassStorageAvailability(p_Platform);
            if (massStorageDeviceFound)
            {

                try
                {
                    p_Platform.MountMemoryStick();

                    String importExportPath = p_Platform.GetImportExportPath(EFileLocation.MemoryStick);

                    // test ob MassStorage erreichbar
                    if (Directory.Exists(importExportPath))
                    {
                        accessibleMassStorage = true;
                    }
                    else
                    {
                        p_Platform.Logger.Error("Can't export to stick (" + importExportPath + ")");
                        // Synchronize waits on the returned sync object, so the method does not
                        // return until the error message has been handled.
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage).Synchronize();
                    }
                }
                catch (Exception ex)
                {
                    p_Platform.Logger.Error("Error in export to stick", ex);
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage).Synchronize();
                }
            }
            else
            { // advise user via blocking popup
                // With no stick found, no mount is tried; the method shows the advice popup with a
                // null sender and returns false.
                ShowAdviceSync(null, CPopupId.Advice_MassStorageDeviceNotFound);
            }
            return accessibleMassStorage;
        }

        public static bool CheckMassStorageAvailability(IPlatform p_Platform)
        {
            // The busy popup stays up only while HasMemoryStick is being queried.
            ShowBusy();
            bool massStorageAvailable = p_Platform.HasMemoryStick;
            HideBusy();

            return massStorageAvailable;
        }
        
        /// <summary>
        /// Passes straight through to the platform, with no popup or error handling.
        /// </summary>
        public static void UnmountMemoryStick(IPlatform p_Platform)
        {
            {
                p_Platform.UnmountMemoryStick();
            }
        }

        private static void ShowBusy()
        {
            // A Busy-type progress with no percentage; HideBusy completes it.
            _Progress = new CObservedProgress(EProgressType.Busy);
            var busyMsg = new CPopupProgress(null, string.Empty, string.Empty, _Progress);
            _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(busyMsg);
        }

        private static void HideBusy()
        {
            // First marks the progress completed so the popup can close, then waits on the message
            // that ShowBusy sent.
            _Progress.NotifyCompleted();
            _ProgressSyncObj.Synchronize();
        }

        public static void ShowAdviceSync(object p_Sender, uint p_AdviceId)
        {
            // Sends the advice message asynchronously and then blocks on its sync object, which
            // makes the call synchronous for the caller.
            var adviceMsg = new CPopupAdvice(p_Sender, string.Empty, p_AdviceId);
            CDispatcher.Instance.SendMessageAsync(adviceMsg).Synchronize();
        }
    }
}
