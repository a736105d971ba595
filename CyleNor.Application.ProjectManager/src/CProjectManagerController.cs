/*
 * Drives the project manager screen: browsing the project tree through an observed folder, opening
 * measurement files, previewing images, exporting, importing, renaming and deleting. InitTools
 * builds ten tool buttons that call the Tool* methods. UpdateToolState recomputes which buttons
 * are enabled from the observed folder's current item after navigation, opening and clearing.
 * Folder loading, previews and some advices run as items of a private work item queue. User
 * dialogs are dispatcher messages whose SyncObject is synchronized to wait for the answer.
 * ShowBusy and HideBusy share one progress popup through two fields, so each ShowBusy must be
 * matched by one HideBusy before the next ShowBusy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Targeting.PointFinder;
using CyleNor.Application.Common;
using CyleNor.ImportExport.Interface;

using log4net;

namespace CyleNor.Application.ProjectManager
{
	//##ModelId=3EC746120104
	public class CProjectManagerController : IAppController, IViewController
	{
		/// <summary>
		/// Folder from which every tool icon in InitTools is loaded.
		/// </summary>
		private const string _ToolImagePath = "./images/app/projectmanager/tool";

		/// <summary>
		/// Created in the constructor under this controller's ApplicationID. It is handed to every
		/// tool, used for queued folder opening, previews and advices, and shut down in
		/// ExitInstance.
		/// </summary>
		private IWorkItemQueue _WorkItemQueue;

		private ILog _Logger;

		/// <summary>
		/// Ten slots filled in InitTools and addressed by the same fixed indices in
		/// UpdateToolState, so the order in both methods must match. Slot 7 is null on the Windows
		/// platform.
		/// </summary>
		CAppTool[] _Tools;

		/// <summary>
		/// The measurement file currently open in the application, or null when none is open.
		/// ToolOpen, ContainsOpenFile and the display name edit compare against its Name.
		/// </summary>
		private CMeasurementFile _MeasurementFile;

		/// <summary>
		/// Caption key passed to the export progress popup.
		/// </summary>
		private const string _ProgressCaptionExporting = "progress.exporting";
        /// <summary>
        /// Shared by ShowBusy and HideBusy. ShowBusy replaces both fields, so busy calls must not
        /// nest; ClearAllFilesWithNoSPs takes a flag so that a caller already showing the popup can
        /// skip the inner pair.
        /// </summary>
        private CObservedProgress _Progress;
        private SyncObject<CMessageResult> _ProgressSyncObj;

		//##ModelId=42228F02030F
		private bool _ExportCancelled = false;
		//##ModelId=42234F9E01FA
		private CObservedFolderItem _ObservedFolder;
		//##ModelId=43029C0A02D7
		private CItemRoot _RootFolder;

        //##ModelId=4240751A0313
        private CCommonSliderValues _CommonSliderValues;

		//##ModelId=4240751B0042
		private CSpecialControllerManager _SpecialControllerManager;

		/// <summary>
		/// Indices of the export location list popup. AskUserFileLocation maps the first two to
		/// locations and treats any other value as no location.
		/// </summary>
		private const int EXPORT_LOCATION_CHOICE_USBSHARE = 0;
		private const int EXPORT_LOCATION_CHOICE_STICK = 1;
		private const int EXPORT_LOCATION_CHOICE_CANCEL = 2;

		//##ModelId=4222C63C0371
		public string ApplicationID
		{
			get
			{
				return "PROJECTMANAGER";
			}
		}

		//##ModelId=4244FF030190
		public CObservedFolderItem ObservedFolder
		{
			get
			{
				return _ObservedFolder;
			}
			set
			{
				_ObservedFolder = value;
			}
		}

		//##ModelId=4221C95D029D
		public CItemRoot RootFolder
		{
			get
			{
				return _RootFolder;
			}
			set
			{
				// Keeps the observed folder pointing at the new root. This relies on
				// _ObservedFolder being non-null, which the constructor guarantees before any
				// setter can run.
				_RootFolder = value;
				_ObservedFolder.FolderItem = _RootFolder;
			}
		}

		//##ModelId=4233468700C8
		public CPointFinderInterface PointFinder
		{
			// The setter ignores the value, because the controller keeps no point finder.
			set
			{
			}
		}

		//##ModelId=4239626B02BB
		public ISensor Sensor
		{
			// The setter ignores the value, because the controller keeps no sensor.
			set
			{
			}
		}

		//##ModelId=42396386016B
		public bool IsSensorAccessible
		{
			get
			{
                // The project manager never reports sensor access.
                return false;
			}
		}

		//##ModelId=4222EA3E035B
		public bool IsDistEnabled
		{
			get
			{
                return false;
			}
		}

        //##ModelId=4222F8070016
		public bool CompensatorMessagesEnabled
		{
            get
            {
                return true;
            }
		}

		//##ModelId=4240751D03D0
        public virtual CCommonSliderValues CommonSliderValues
		{
			set
			{
				_CommonSliderValues = value;
			}
		}

		//##ModelId=4240751C031A
        public virtual CSpecialControllerManager SpecialControllerManager
		{
			set
			{
				_SpecialControllerManager = value;
			}
		}

		//##ModelId=4240B8CA033C
        public virtual List<CObservedResult> Results
		{
			get
			{
                // Returns a new empty list on every call, so this controller never reports
                // results.
                return new List<CObservedResult>();
			}
		}

		//##ModelId=4222ED5B035E
		public CProjectManagerController()
		{
			// The logger is created first, because the queue receives it. InitTools comes after
			// the queue, because every tool is bound to it.
			_Logger  = log4net.LogManager.GetLogger(EPackages.Application.ToString());
			_WorkItemQueue = new CWorkItemQueue(ApplicationID, new ErrorCallbackDelegate(OnWorkItemError), _Logger);

			InitTools();

			// The observed folder's open action is routed through ToolOpenCallback rather than
			// straight to ToolOpen.
			_ObservedFolder = new CObservedFolderItem(new ToolFunction(ToolOpenCallback), true);
		}

		private void ToolOpenCallback()
		{
			// Ignores the request while a queued work item, such as a folder load, is running, so
			// an open from the folder view does not overlap it.
			if ( ! _WorkItemQueue.IsWorkItemRunning )
			{
				ToolOpen();
			}
		}

		//##ModelId=44107959037D
		public EViewfinderControlConfiguration ViewfinderControlConfiguration
		{
			get
			{
				return EViewfinderControlConfiguration.Normal;
			}
		}

		//##ModelId=47F1A8A00109
		public EApplicationLock IsLocked
		{
			get
			{
				return EApplicationLock.Unlocked;
			}
		}

		//##ModelId=47F1A8A0016B
		public CMeasurementFile MeasurementFile
		{
			set
			{
				_MeasurementFile = value;
			}
		}

		//##ModelId=42E5FE29037B
		public void Activate(bool p_MeasurementApplicationChanged)
		{
			// update project & measurement file info
			_WorkItemQueue.QueueWorkItem("Open root folder",new WaitCallback(OpenFolder),_RootFolder);
		}

		//##ModelId=42E5FE29037D
		public void Deactivate()
		{
		}

		//##ModelId=4222EB460390
		public void Close()
		{
		}

		//##ModelId=42322DB40232
		public bool Unlock(bool p_Force)
		{
			// Nothing is ever locked, so unlocking succeeds whatever p_Force says.
			return true;
		}

		//##ModelId=4222F2E902BF
		public void ExitInstance()
		{
            _WorkItemQueue.Shutdown();
		}

		//##ModelId=4222C4DD0300
		public CAppTool[] GetAppTools()
		{
			// Returns the array itself, so callers see the Enabled changes that UpdateToolState
			// makes later.
			return _Tools;
		}

		//##ModelId=42D166170175
		public bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
		{
            // Reports every remote key as handled while taking no action on it.
            return true;
		}

		//##ModelId=42E43F790021
		public bool ProcessDistResponse(IResponse p_Response)
		{
            // Distance responses are never processed by this controller.
            return false;
		}

		//##ModelId=4221FBFB0015
		public void UpdateToolState()
		{
			// exit
			_Tools[0].Enabled = true;

			// new
			_Tools[1].Enabled = GetEnableNew();

			// prev
			_Tools[2].Enabled = GetEnableMovePrev();

			// next
			_Tools[3].Enabled = GetEnableMoveNext();

			// open
			_Tools[4].Enabled = (_ObservedFolder.Items.Count > 0);

			// preview
			_Tools[5].Enabled = GetEnablePreview();

			// export
			_Tools[6].Enabled = GetEnableExport();

			// import
			if ( null  != _Tools[7] )
			{
				// Slot 7 exists only off the Windows platform, hence the null check; every other
				// slot is always created.
				_Tools[7].Enabled = GetEnableImport();
			}

			// edit
			_Tools[8].Enabled = GetEnableEdit();

			// clear
			_Tools[9].Enabled = GetEnableClear();
		}

		//##ModelId=4256012C02BC
		private void NotifyStorageUsageChanged()
		{
			CDispatcherMessage _CoreMessage = new CMessageStorageUsageChanged (this);
			// Waits until the storage usage message has been handled. Export and import send it
			// once they finish.
			CDispatcher.Instance.SendMessageAsync(_CoreMessage).Synchronize();
		}

		//##ModelId=424E50160230
		private void ToolExitFolder()
		{
			// No parent means the root is shown, so exiting closes the application instead of
			// moving up. Otherwise the parent folder is loaded on the queue through OpenFolder.
			if (_ObservedFolder.ParentFolder == null)
			{
				CMessageCloseApplication _CoreMessage = new CMessageCloseApplication(this,false);
				CDispatcher.Instance.SendMessageAsync(_CoreMessage).Synchronize();
				UpdateToolState();
			}
			else
			{
				_WorkItemQueue.QueueWorkItem("Open parent folder",new WaitCallback(OpenFolder),_ObservedFolder.ParentFolder);
			}
		}

		//##ModelId=42228B3401DE
		private void ToolNew()
		{
			// show dialog with folder name bound to next project
			// ensure this dialog is on the high level of recorded folder dialogs
			if (!(_ObservedFolder.FolderItem is CItemRoot))
			{
				// Switches the view to the root first, so the new project folder is created and
				// shown at project level.
				_ObservedFolder.FolderItem = _RootFolder;
			}
			NewProjectFolder();
			// new folder should now be a child of the observed folder and active

			// existing folder
			UpdateToolState();
		}

		//##ModelId=4222A0410189
		private void ToolMovePrev()
		{
			// Moves by one item. Prev and Next are disabled at the list ends by GetEnableMovePrev
			// and GetEnableMoveNext.
			_ObservedFolder.MovePrevItem();
			UpdateToolState();
		}

		//##ModelId=4222A04100DD
		private void ToolMoveNext()
		{
			_ObservedFolder.MoveNextItem();
			UpdateToolState();
		}

		//##ModelId=4223EBE90079
		private void ToolOpen()
		{
			// Dispatches by item type. Folders are loaded on the queue. Measurement files are
			// opened unless they belong to the temporary project or are already open. Snapshots,
			// secure points and error snapshots are previewed.
			if (_ObservedFolder.CurrentItem is CItemFolder)
			{
				_WorkItemQueue.QueueWorkItem("Open folder",new WaitCallback(OpenFolder),_ObservedFolder.CurrentItem);
			}
			else if (_ObservedFolder.CurrentItem is CItemMeasurementFile)
			{
				if (_ObservedFolder.FolderItem is CItemTemporaryProject)
				{
					// A measurement file inside the temporary project is not opened; the
					// application is closed instead.
					CMessageCloseApplication _CoreMessage = new CMessageCloseApplication(this, false);
					CDispatcher.Instance.SendMessageAsync(_CoreMessage).Synchronize();
					UpdateToolState();
				}
				else if (_MeasurementFile == null || _MeasurementFile.Name != _ObservedFolder.CurrentItem.Name)
				{
					// Opens when no file is open or a file with a different Name is open. Choosing
					// the file that is already open shows an advice instead.
					OpenMeasurementFile((CItemMeasurementFile)_ObservedFolder.CurrentItem);
				}
                else
                {
                    CPopupHelper.ShowAdviceAsync(_WorkItemQueue, this, CPopupId.Advice_FileAlreadyOpen);
                }
			}
			else if (_ObservedFolder.CurrentItem is CItemSnapshot || _ObservedFolder.CurrentItem is CItemSecurePoint || _ObservedFolder.CurrentItem is CItemMeasurementError)
			{
			  ToolPreview();
			}

			UpdateToolState();
		}

		//##ModelId=4222E61F0120
		private void ToolPreview()
		{
			// Stays null when the current item is of none of the three image types, and Preview
			// receives it as null.
			CPersistentImage persistentImage = null;
			string filename = _ObservedFolder.CurrentItem.Name;

			if (_ObservedFolder.CurrentItem is CItemSnapshot)
			{
				CItemSnapshot item = (CItemSnapshot) _ObservedFolder.CurrentItem;
				persistentImage = item.PersistentImage.Clone();
			} else if (_ObservedFolder.CurrentItem is CItemSecurePoint)
			{
				CItemSecurePoint item = (CItemSecurePoint) _ObservedFolder.CurrentItem;
				persistentImage = item.PersistentImage.Clone();
			} else if (_ObservedFolder.CurrentItem is CItemMeasurementError)
			{
				CItemMeasurementError item = (CItemMeasurementError) _ObservedFolder.CurrentItem;
				persistentImage = item.PersistentImage.Clone();			
			}

			// WaitCallback takes a single state object, so the image and the name travel in an
			// object array that Preview unpacks in the same order.
			_WorkItemQueue.QueueWorkItem("Preview image",new WaitCallback(Preview),new object[]{ persistentImage, filename });
		}


		//##ModelId=4222A04100EE
		private void ToolExport()
		{
			// Becomes true only when mounting the stick fails; the export is then skipped without
			// a message.
			bool mountMassStorageError = false;

			EFileLocation exportLocation = GetExportLocation();

			// NoLocation means the user chose no location in the list.
			if(exportLocation != EFileLocation.NoLocation)	// If we really want to export
			{
				string path = CConfiguration.Instance.Platform.GetImportExportPath(exportLocation);

				if(exportLocation == EFileLocation.MemoryStick)
				{
					mountMassStorageError = !CMassStorageHelper.TryMountMassStorage(CConfiguration.Instance.Platform);
				}

				if(!mountMassStorageError)
				{
					Export(path);

					// unmount only if we have really mounted
					if(exportLocation == EFileLocation.MemoryStick)
					{
						// Reached only after a successful mount, because a failed mount skips this
						// whole block.
						CMassStorageHelper.UnmountMemoryStick(CConfiguration.Instance.Platform);
					}
				}
			}
		}

		private void Export(string p_ExportPath)
		{
			// True only when one of the three export branches ran to completion. An item of any
			// other type exports nothing and gets no success flash.
			bool _DataExported = false;
			// Reset before the popup opens, so a cancel recorded during an earlier export does not
			// suppress this export's success flash.
			SetExportCancelled(false);

			CObservedProgress et = new CObservedProgress(EProgressType.CompletedPercentage);
			// The progress popup's cancel raises this event; the handler forwards the cancel to
			// the export interface and records it.
			et.Cancelled += new EventHandler(OnExportCancelled);

			CPopupProgress cp = new CPopupProgress(this,_ProgressCaptionExporting,string.Empty,et);
			SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(cp);
			try
			{
				// A project folder exports the whole project. A measurement file exports just that
				// file of its parent project. A snapshot or secure point folder exports the parent
				// project's snapshots.
				if (_ObservedFolder.CurrentItem is CItemProjectFolder)
				{
					CExportInterface.Export((CItemProjectFolder)_ObservedFolder.CurrentItem, p_ExportPath, et);
					_DataExported = true;
				}
				else if (_ObservedFolder.CurrentItem is CItemMeasurementFile)
				{
			        CExportInterface.Export((CItemProjectFolder)_ObservedFolder.FolderItem, _ObservedFolder.CurrentItem.Name, p_ExportPath, et, 100);
			        _DataExported = true;
				}
				else if (_ObservedFolder.CurrentItem is CItemSnapshotFolder || _ObservedFolder.CurrentItem is CItemSecurePointFolder)
				{
					CExportInterface.ExportSnapshots((CItemProjectFolder)_ObservedFolder.FolderItem, p_ExportPath, et);
					_DataExported = true;
				}
			}
			catch (ExceptionCore ec)
			{
				// Both handlers log the error and show the same storage error; for core exceptions
				// the internal info is added to the log.
				_Logger.Error("Error in export: " + ec.GetInternalInfo(),ec);
                CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage);
			}
			catch (Exception ec)
			{
				_Logger.Error("Error in export",ec);
                CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage);
			}
			finally
			{
				// enhancement for abort handling
					// in case of exception the popup must be closed
				if(!so.IsSignalled)
				{
                	// The popup is completed and awaited only if it is not already signalled, so
                	// it closes whether the export finished, threw or was cancelled.
                	et.NotifyCompleted();
					so.Synchronize();
				}
			}

			// Show flash success if export has been realized with success
			if(_DataExported && !WasExportCancelled())
			{
				// Shown only when data was exported and no cancel was recorded. A cancel during
				// the export still leaves _DataExported true, so the cancel flag is what blocks
				// the flash.
				CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
			}

			// Runs on every path, including errors and cancels.
			NotifyStorageUsageChanged();
		}

		//##ModelId=4222F8070071
		private bool WasExportCancelled()
		{
			lock (this)
			{
				// Uses the same lock as SetExportCancelled, because the cancel event handler
				// writes the flag and Export reads it after the export returns.
				return _ExportCancelled;
			}
		}

		//##ModelId=4222F80700E5
		private void SetExportCancelled(bool p_Cancelled)
		{
			lock (this)
			{
				_ExportCancelled = p_Cancelled;
			}
		}

		private EFileLocation GetExportLocation()
		{
			EFileLocation	location = EFileLocation.Local;

			// Only on this platform is the user asked where to export. Elsewhere the local
			// location is used without a dialog.
			if(CConfiguration.Instance.Platform.Name == "Archos5")
			{
				location = AskUserFileLocation();
			}

			return location;
		}

		//##ModelId=4222F80701F9
		private void OnExportCancelled(object p_Sender, EventArgs p_EventArgs)
		{
			// Cancels the running export first, then records the cancel so that Export skips its
			// success flash.
			CExportInterface.Cancel();
			SetExportCancelled(true);
		}

		//##ModelId=4FE48A710123
		private void ToolImport()
		{
			// Import always reads from the memory stick. If mounting fails, nothing is imported
			// and no storage change is notified.
			if(CMassStorageHelper.TryMountMassStorage(CConfiguration.Instance.Platform))
			{
				ImportFile();

				CMassStorageHelper.UnmountMemoryStick(CConfiguration.Instance.Platform);

                // notify import folder usage change
                NotifyStorageUsageChanged();
			}
		}


		//##ModelId=4FE4B9A601CA
		private void ImportFile()
		{
			// Becomes true only when the destination exists and the user answers no to overwriting
			// it; the copy is then skipped.
			bool fileAlreadyExists = false;

			// Ask user the file he want to copy
			CMessageResultImport result = AskUserFileToImport();

			if(result.IsValid)	// Is the file valid ?
			{
				string sourcePath = result.ImportFile;
				_Logger.Info("Import file from stick: " + sourcePath);

                string systemFolder = CConfiguration.Instance.Platform.SharedFolder;
                string importFolder = CConfiguration.Instance.UserSettings.ImportPath;
                // A relative import path is placed under the platform's shared folder when one is
                // configured. A rooted path, or an empty shared folder, leaves the path unchanged.
                // For example, the relative path import under shared folder S gives S/import, and
                // the destination keeps the source's file name.
                if ( ! Path.IsPathRooted(importFolder) && ! String.IsNullOrEmpty(systemFolder) )
                {
                    importFolder = Path.Combine(systemFolder, importFolder);
                }
				string destPath = Path.Combine(importFolder, Path.GetFileName(sourcePath));

                _Logger.Info("...copy to: " + destPath);
				
                if(File.Exists(destPath))	// show warning if the file exists
				{
					string[] argument = { Path.GetFileName(destPath) };
					CMessageResultConfirm res =	CPopupHelper.ConfirmSync(	this, 
												CPopupId.Confirm_OverwriteFile,
												argument);

					// Only an explicit no skips the copy. Any other answer goes on to ImportFile,
					// which overwrites the existing file.
					fileAlreadyExists = (res.Result == EResultConfirm.eNo);
				}

				// copy
				if(!fileAlreadyExists)
				{
					ImportFile(sourcePath, destPath);
				}
			}
		}

		private void ImportFile(string p_Source, string p_Dest)
		{
			try
			{
				// Overwrite is passed as true, because an existing destination was already
				// confirmed by the caller. A flash reports success.
				File.Copy(p_Source, p_Dest, true);
				CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
			}
			catch(IOException ioEx)
			{
				_Logger.Error(String.Format("IO exception importing file {0} to {1}", p_Source, p_Dest), ioEx);

				/*
				 * Can we get the error code in C#, to test if the error is a disk full error ?
				 * In the meantime we check if the error message contains "full" (as French and English message)
				 */
				if ( !String.IsNullOrEmpty(ioEx.Message) && ioEx.Message.ToLower().Contains("full") )
				{
					// The message was lowercased, so "full" in any letter case selects the
					// disk-full error. Every other IO error shows the generic storage error.
					CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ExportFailedDiskFull);
				}
				else
				{
					CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage);
				}
			}
			catch(Exception ex)
			{
				_Logger.Error(String.Format("Undefined exception importing file {0} to {1}", p_Source, p_Dest), ex);
                CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbStorage);
			}
		}

		//##ModelId=42228B5200D2
		private void ToolEditName()
		{
			// At the root the current item is a project, which is renamed unless it is the
			// temporary project. Inside a project only measurement files are handled, and only
			// their display name changes, not the file name.
			if (_ObservedFolder.FolderItem is CItemRoot)
			{
				CItemProjectFolder item = _ObservedFolder.CurrentItem as CItemProjectFolder;
				if (!(item is CItemTemporaryProject))
				{
					EditProjectName(item);
				}
			}
			else if (_ObservedFolder.FolderItem is CItemProjectFolder)
			{
				CItemMeasurementFile item = _ObservedFolder.CurrentItem as CItemMeasurementFile;
				if (item != null)
				{
					string fileName = item.Name;
					EditMeasurementFileDisplayName(fileName);
				}
			}
		}

		//##ModelId=42228B640214
		private void ToolClear()
		{
			// At the root the clear choice list is shown. Inside a project, a measurement file or
			// a snapshot folder is cleared. Inside a snapshot folder, any item except a secure
			// point is passed to ClearSnapshot.
			if (_ObservedFolder.FolderItem is CItemRoot)
			{
				ClearProject();
			}
			else if (_ObservedFolder.FolderItem is CItemProjectFolder)
			{
                if (_ObservedFolder.CurrentItem is CItemMeasurementFile)
				    ClearMeasurementFile();
                else if (_ObservedFolder.CurrentItem is CItemSnapshotFolder)
                    ClearSnapshotFolder();
			}
			else if (_ObservedFolder.FolderItem is CItemSnapshotFolder && (! (_ObservedFolder.CurrentItem is CItemSecurePoint)))
			{
				ClearSnapshot();
			}

			UpdateToolState();
		}

		//##ModelId=4222A04100FD
		private bool GetEnableExport()
		{
			CItemBase _CurrentItem = _ObservedFolder.CurrentItem;
			CItemProjectFolder _CurrentProjectFolder = _CurrentItem as CItemProjectFolder;
			CItemMeasurementFile _MeasurementFile = _CurrentItem as CItemMeasurementFile;

           // Enabled for a non-virtual project folder, for a measurement file whose project is not
           // virtual, for a snapshot folder and for a secure point folder. Example: a measurement
           // file in a virtual project passes both null-or-virtual tests and is no snapshot
           // folder, so the result is false.
           if (_CurrentProjectFolder == null || _CurrentProjectFolder.IsVirtual)
           {
				if (_MeasurementFile == null || ((CItemProjectFolder)_MeasurementFile.Parent).IsVirtual)
                {
                    if (!(_CurrentItem is CItemSnapshotFolder))
                    {
                        return (_CurrentItem is CItemSecurePointFolder);
                    }
                }
           }
           return true;
		}

		//##ModelId=4222A091003E
		private bool GetEnableImport()
		{
            // Import is enabled only on the platform that matches the same name check
            // GetExportLocation uses.
            return ( CConfiguration.Instance.Platform.Name == "Archos5" );
		}

		//##ModelId=4222A04100FE
		private bool GetEnableMoveNext()
		{
			// Example: with 3 items, index 2 is the last one, 2 < 2 fails and Next is disabled; at
			// index 1 it is enabled.
			return (_ObservedFolder.CurrentItemIndex < _ObservedFolder.Items.Count-1);
		}

		//##ModelId=4222A0410100
		private bool GetEnableMovePrev()
		{
			return (_ObservedFolder.CurrentItemIndex > 0);
		}

		//##ModelId=4222A0410102
		private bool GetEnableNew()
		{
			// no project folders
			bool _ProjectExists = false;

			// show only in root folder
			CItemRoot _Root = _ObservedFolder.FolderItem as CItemRoot;
			// New is offered only at the root, and only while the root reports no
			// NewProjectFolder.
			if (_Root != null)
			{
				// there are no project folders
				_ProjectExists = ((CItemRoot)_ObservedFolder.FolderItem).NewProjectFolder!=null;
			}

			return _Root != null && !_ProjectExists;
		}

		//##ModelId=42CF8A8A00C4
		private bool GetEnablePreview()
		{
			if (_ObservedFolder.CurrentItem == null)
			{
				return false;
			}

			return _ObservedFolder.CurrentItem is CItemSnapshot || _ObservedFolder.CurrentItem is CItemSecurePoint;
		}

		//##ModelId=4222A04100F7
		private bool GetEnableEdit()
		{
			CItemProjectFolder _CurrentProjectFolder = _ObservedFolder.CurrentItem as CItemProjectFolder;
			CItemMeasurementFile _MeasurementFile = _ObservedFolder.CurrentItem as CItemMeasurementFile;
			// A project can be renamed when it is not the temporary project and does not hold the
			// open measurement file. A measurement file can be renamed when its project holds no
			// open file.
			bool _HasProjectFileEdition = (_CurrentProjectFolder != null) &&
										  !(_ObservedFolder.CurrentItem is CItemTemporaryProject) &&
										  !ContainsOpenFile(_CurrentProjectFolder);
			bool _HasMeasurementFileEdition = (_MeasurementFile != null) && !ContainsOpenFile((CItemProjectFolder)_MeasurementFile.Parent);

			return _HasProjectFileEdition || _HasMeasurementFileEdition;
		}

		//##ModelId=4222A04100E8
		private bool GetEnableClear()
		{
			// no project folders
			if (_RootFolder.Items.Count == 0)
			{
				// An empty root offers nothing to clear, whatever the current item is.
				return false;
			}

			// remove options for logging folder
			CItemBase _ActiveItem = _ObservedFolder.CurrentItem;
			if (_ActiveItem != null)
			{
				if (_ActiveItem.Parent != null)
				{
					if(_ActiveItem.Parent is CItemTemporaryProject)
					{
						// Nothing inside the temporary project can be cleared.
						return false;
					}
				}
			}

			// secure points do not have a clear option
			if (_ActiveItem is CItemSecurePoint)
			{
				return false;
			}
			// snapshot folder of the open measurement file is not to be removed
			else if (_ActiveItem is CItemSnapshotFolder &&
				     ContainsOpenFile((CItemProjectFolder)_ActiveItem.Parent))
			{
				return false;
			}
			// snapshot in the snapshot folder of the open measurement file is not to be removed
			else if (_ActiveItem is CItemSnapshot &&
				     ContainsOpenFile((CItemProjectFolder)_ActiveItem.Parent.Parent))
			{
				return false;
			}

			// all other cases
			return true;
		}

		// // process folder / file opening
		//##ModelId=4233017B0285
		private void OpenFolder(object p_State)
		{
			// Queued with a folder as its state by Activate, ToolExitFolder and ToolOpen.
			CItemFolder folder = (CItemFolder)p_State;

            // update data in item
			if (folder!=_RootFolder || CConfiguration.Instance.Platform.ProjectsCanBeChangedFromOutside)
			{
				// Every folder except the root is refreshed each time it is opened. The root is
				// refreshed only when the platform allows projects to change from outside;
				// otherwise its loaded items are reused.
				_Logger.Debug("Update folder content " + folder.Name);

				ShowBusy();
                try
                {
				    folder.UpdateItems();
				}
                finally
                {
                    HideBusy();
                }
			}

			// set new folder
			_ObservedFolder.FolderItem = folder;
			// The observed folder is switched after the refresh, so it shows the updated items.
			UpdateToolState();
		}

		//##ModelId=4246E2D402DB
		private void ClearProject()
		{
			CItemProjectFolder _CurrentProjectFolder = _ObservedFolder.CurrentItem as CItemProjectFolder;
            // The last argument is false only for the temporary project.
            CClearProjectFolderPopup popup =
                new CClearProjectFolderPopup(this, "clear_folder", ! (_CurrentProjectFolder is CItemTemporaryProject));
			SyncObject<CMessageResult> sMessageResult = CDispatcher.Instance.SendMessageAsync(popup);
			sMessageResult.Synchronize();
			CMessageResultList _ResultList = (CMessageResultList)sMessageResult.Result;

            // Branches on the text key of the chosen list entry; any other text does nothing.
            switch (_ResultList.Result.Text)
			{
                case "popups.4800.list_clear_folder":
					// confirmation popup
					string[] argument = { _CurrentProjectFolder.Name };

					try
					{
						CMessageResultConfirm result =	CPopupHelper.ConfirmSync(	this, 
							CPopupId.Confirm_DeleteFolder,
							argument);

						bool _Confirmed = ( result.Result == EResultConfirm.eYes );
						bool _FileDeletion = false;

						// A second question is asked only when the project holds secure points.
						// Cancel aborts; yes deletes only the measurement files without secure
						// points and keeps the project; any other answer deletes the whole
						// project.
						if ( _Confirmed && _CurrentProjectFolder.GetSecurePointIds().Count > 0)
                        {
                            CPopupConfirm popup1 = new CPopupConfirm(this, CPopupId.Confirm_DeleteProjectFolderWithSPs);
                            SyncObject<CMessageResult> sMessageResult1 = CDispatcher.Instance.SendMessageAsync(popup1);
                            sMessageResult1.Synchronize();
                            CMessageResultConfirm result1 = (CMessageResultConfirm)sMessageResult1.Result;
                            
                            _Confirmed = ( result1.Result != EResultConfirm.eCancel );
                            _FileDeletion = ( result1.Result == EResultConfirm.eYes );
						}

						if(_Confirmed)
						{
							if (_FileDeletion)
                            {
								ClearAllFilesWithNoSPs(_CurrentProjectFolder, true);
                            }
                            else
                            {
								ClearProjectFolder(_CurrentProjectFolder);
							}
						}
					}
					catch(Exception ex)
					{
						// Anything thrown here, including by GetSecurePointIds, is only logged as
						// a warning, with no popup.
						_Logger.Warn("error while getting secure points!", ex);
					}
					break;
                case "popups.4800.list_clear_all_folders":
					ClearAllProjectFolders();
					break;

                case "popups.4800.list_clear_import_memory":
                    ClearCommonFolder(ECommonFolder.Import);
                    break;

                case "popups.4800.list_clear_export_memory":
                    ClearCommonFolder(ECommonFolder.Export);
					break;
            }
		}

		//##ModelId=4256012C02BF
		private void ClearCommonFolder(ECommonFolder p_CommonFolder)
		{
			EFileLocation location = GetCommonFolderLocation();

            // Stick contents are deleted only while the stick is mounted, and it is unmounted
            // right after. The local or shared location needs no mount. A failed mount skips the
            // deletion without a message.
            if (AskUserConfirmCommonFolderClearing(location, p_CommonFolder))
            {
				if(location == EFileLocation.MemoryStick)
				{
					if (CMassStorageHelper.TryMountMassStorage(CConfiguration.Instance.Platform))
					{
						TryDeletingDirectoryContent(GetCommonFolderPath(location, p_CommonFolder));            
						CMassStorageHelper.UnmountMemoryStick(CConfiguration.Instance.Platform);
					}
				}
				else
				{
					TryDeletingDirectoryContent(GetCommonFolderPath(location, p_CommonFolder));  
				}
            }
		}

		/*
		 * On Archos5, use the mass storage if it is present,
		 * otherwise the USB share
		 */
		private EFileLocation GetCommonFolderLocation()
		{
			EFileLocation location = EFileLocation.Local;

			if(CConfiguration.Instance.Platform.Name == "Archos5")
			{
				location = CMassStorageHelper.CheckMassStorageAvailability(CConfiguration.Instance.Platform) ? EFileLocation.MemoryStick : EFileLocation.SharedFolder;
			}

			return location;
		}

		private string GetCommonFolderPath(EFileLocation p_Location, ECommonFolder p_Folder)
		{
            string path;
            if (p_Folder == ECommonFolder.Export)
            {
                path = CConfiguration.Instance.UserSettings.ExportPath;
            }
            else if (p_Folder == ECommonFolder.Import)
            {
                path = CConfiguration.Instance.UserSettings.ImportPath;
            }
            else
            {
                // Only Export and Import have configured paths; any other value throws.
                throw new ArgumentException();
            }

            if (!Path.IsPathRooted(path))
            {
                string location = CConfiguration.Instance.Platform.GetImportExportPath(p_Location);
                // A relative setting is resolved against the root for that location, so the same
                // setting points into the stick or into the shared folder depending on p_Location.
                path = Path.Combine(location, path);
            }

            return path;
		}

		private void TryDeletingDirectoryContent(string p_Path)
		{
			// Stays false when DeleteDirectoryContent throws, for example when Directory.GetFiles
			// finds no such directory, so the error popup is shown in that case too.
			bool _AllFilesDeleted = false;

			ShowBusy();
			try
			{
				_AllFilesDeleted = DeleteDirectoryContent(p_Path);
			}
			catch (Exception ex)
			{
				_Logger.Error(String.Format("Delete directory {0} content failed", p_Path), ex);
			}
			finally
			{
				HideBusy();

				// Runs in the finally block after the busy popup closes, so every attempt ends
				// with either a flash or an error.
				if(_AllFilesDeleted)
				{
					CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
				}
				else
				{
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SomeFileNotDeleted);
				}
			}
		}

		//##ModelId=4222A0410102
        private bool AskUserConfirmCommonFolderClearing(EFileLocation p_Location, ECommonFolder p_Folder)
		{
            uint popupId;

            // There are four confirmations: one per folder for the stick and one per folder for
            // any other location. An unknown folder throws before any popup is shown.
            if (p_Location == EFileLocation.MemoryStick)
            {
                if (p_Folder == ECommonFolder.Export)
                {
                    popupId = CPopupId.Confirm_MassStorageClearExport;
                }
                else if (p_Folder == ECommonFolder.Import)
                {
                    popupId = CPopupId.Confirm_MassStorageClearImport;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                if (p_Folder == ECommonFolder.Export)
                {
                    popupId = CPopupId.Confirm_UsbShareClearExport;
                }
                else if (p_Folder == ECommonFolder.Import)
                {
                    popupId = CPopupId.Confirm_UsbShareClearImport;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            CMessageResultConfirm result = CPopupHelper.ConfirmSync(this, popupId);
			// Only yes confirms; any other answer leaves the folder untouched.
			return (result.Result == EResultConfirm.eYes);
		}


		//##ModelId=42C08A050246
		private bool DeleteDirectoryContent(string p_Path)
		{
			_Logger.Info("Delete content of directory " + p_Path);

			bool _AllFilesDeleted = true;

			// Top-level files are deleted first, then every subdirectory with its contents; p_Path
			// itself remains. A failing entry is logged, the remaining entries are still tried,
			// and the result turns false.
			foreach (string file in Directory.GetFiles(p_Path))
			{
				try
				{
					File.Delete(file);
				}
				catch(Exception e)
				{
					_Logger.Error("Can't delete file " + file, e);
					_AllFilesDeleted = false;
				}
			}

			foreach (string directory in Directory.GetDirectories(p_Path))
			{
				try
				{
					Directory.Delete(directory, true);
				}
				catch (Exception e)
				{
					_Logger.Error("Can't delete file " + directory, e);
					_AllFilesDeleted = false;
				}
			}

			return _AllFilesDeleted;
		}

		//##ModelId=423200860298
		private void ClearAllProjectFolders()
		{
			bool _Confirmed = false;
			bool _FileDeletion = false;

			// The busy popup covers only the secure point query and is closed before the
			// confirmations.
			ShowBusy();

            // check for secure points
            CItemAllSecurePointFolder allSecurePoints = null;

			try
			{
                allSecurePoints = _RootFolder.GetAllSecurePoints();
			}
			catch(Exception e)
			{
				_Logger.Error("Error in getting secure points", e);
				// When the query fails, the user sees an error, allSecurePoints stays null and the
				// secure point question below is not asked.
				CDispatcher.Instance.SendMessageAsync(new CPopupError(this,"Unknown Error", 1u, e.Message)).Synchronize();
			}
			finally
			{
				HideBusy();
			}

            // confirmation popup
			CMessageResultConfirm result =	CPopupHelper.ConfirmSync(	this, 
										CPopupId.Confirm_DeleteAllFolders);
			_Confirmed = ( result.Result == EResultConfirm.eYes );

			// Same answer mapping as in ClearProject: cancel aborts, yes keeps the projects that
			// have secure points, and any other answer deletes everything.
			if(_Confirmed && allSecurePoints != null && allSecurePoints.Items.Count > 0)
			{
                CMessageResultConfirm result1 =	CPopupHelper.ConfirmSync(	this, 
							CPopupId.Confirm_DeleteProjectFolderWithSPs);
				_Confirmed = ( result1.Result != EResultConfirm.eCancel );
				_FileDeletion = ( result1.Result == EResultConfirm.eYes );
			}

			if(_Confirmed)
			{
				if (_FileDeletion)
                {
					ClearAllProjectFoldersKeepingSPs();
                }
                else
                {
					ClearCompletelyAllProjectFolders();
				}
			}
		}

		//##ModelId=42597D0D01A4
		private void ClearCompletelyAllProjectFolders()
		{
			ShowBusy();

			// Every project name of the root is collected and all those projects are deleted in
			// one DeleteProjects call.
			List<string> _ProjectNames = _RootFolder.GetAllProjectNames();
			
			try
			{
				_ObservedFolder.DeleteProjects(_ProjectNames);
			}
			catch(Exception e)
			{
				_Logger.Error("Error in deleting project", e);
				CDispatcher.Instance.SendMessageAsync(new CPopupError(this,"Unknown Error", 1u, e.Message)).Synchronize();
			}
			finally
			{
				HideBusy();
			}
		}

		//##ModelId=4256012C02F0
		private void ClearAllProjectFoldersKeepingSPs()
		{
			ShowBusy();

			List<string> _ProjectNamesToBeDeleted = new List<string>(); 
			try
			{
				// Walks the observed folder's items, which are the root's projects, because this
				// path starts from ToolClear at the root.
				foreach (CItemBase i in _ObservedFolder.Items)
				{
					if (i is CItemProjectFolder)
					{
						CItemProjectFolder project = (CItemProjectFolder) i;

						// Projects without secure points are only named here and are removed
						// together after the loop. Projects with secure points keep their folder
						// and lose only their files without secure points.
						if (project.GetSecurePointIds().Count == 0)
						{
							_ProjectNamesToBeDeleted.Add(project.Name);
						}
						else
						{
							// Passes false because this method already shows the busy popup, and a
							// nested ShowBusy would overwrite its fields.
							ClearAllFilesWithNoSPs(project, false);
						}
					}
				}

				_ObservedFolder.DeleteProjects(_ProjectNamesToBeDeleted);
			}
			catch(Exception e)
			{
				_Logger.Error("Error in deleting project", e);
				CDispatcher.Instance.SendMessageAsync(new CPopupError(this,"Unknown Error", 1u, e.Message)).Synchronize();
			}
			finally
			{
				HideBusy();
			}
		}

		//##ModelId=4256012C02D3
		private void ClearAllFilesWithNoSPs(CItemProjectFolder p_Project, bool p_ShowProgress)
		{
			// When p_ShowProgress is false, a caller that already shows the busy popup keeps using
			// it.
			if (p_ShowProgress)
            {
				ShowBusy();
            }

			try
			{
				List<string> measurementFileNames = p_Project.GetMeasurementFileNames(false);
				foreach(string name in measurementFileNames)
				{
					// A file is deleted only when it has no secure point ids of its own; the
					// project folder itself is never removed here.
					if (p_Project.GetSecurePointIds(name).Count == 0)
					{
						p_Project.DeleteMeasurementFile(name);
					}
				}
			}
			catch(Exception e)
			{
				// A failure ends the loop. Files deleted before it stay deleted, and an error
				// popup reports the failure.
				_Logger.Error("Error in deleting measurement files", e);
				CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SomeFileNotDeleted);
			}
			finally
			{
				if (p_ShowProgress)
                {
					HideBusy();
                }
			}
		}

		//##ModelId=425601270149
		private void ClearProjectFolder(CItemProjectFolder p_Project)
		{
			ShowBusy();	
			try
			{
				_ObservedFolder.DeleteProject(p_Project);
			}
			catch(Exception e)
			{
				_Logger.Error("Error in deleting project", e);
				CDispatcher.Instance.SendMessageAsync(new CPopupError(this, "Unknown Error", 1u, e.Message)).Synchronize();
			}
			finally
			{
				HideBusy();
			}
		}

		//##ModelId=42333FE10109
		private void Preview(object p_State)
		{
			// Unpacks the array built by ToolPreview: the image first, the file name second.
			object[] _Params = (object[])p_State;
			CPersistentImage _Image = (CPersistentImage) _Params[0];
			string _Filename = (string)_Params[1];

			CDispatcherMessage _CoreMessage;
			if (_Image == null)
			{
				_CoreMessage = new CPopupAdvice(this, null, "%1", new string[] { _Filename }, String.Empty, null);
			}
			else
			{
				// The bitmap is disposed only after Synchronize returns, that is after the viewer
				// popup has closed, so it stays valid while it is shown.
				using(Bitmap bitmap = _Image.GetBitmap())
                {
                    _CoreMessage = new CPopupFotoViewer(this, _Filename, bitmap);
                    {
                        SyncObject<CMessageResult> sMessageResult = CDispatcher.Instance.SendMessageAsync(_CoreMessage);
                        sMessageResult.Synchronize();
                    }
                }
			}
		}

		//##ModelId=42333FB50106
		private void ClearMeasurementFile()
		{
			bool _Confirmed = true;

			CItemBase _CurrentMeasurement = _ObservedFolder.CurrentItem;
			CItemProjectFolder _CurrentProject = (CItemProjectFolder)_CurrentMeasurement.Parent;
			_CurrentProject.GetSecurePointIds(_CurrentMeasurement.Name);

			// A file with secure points needs an explicit yes before anything else is asked.
			if (_CurrentProject.GetSecurePointIds(_CurrentMeasurement.Name).Count > 0)
			{
				CPopupConfirm popupConfirm = new CPopupConfirm(this, CPopupId.Confirm_DeleteMeasurementWithSPs);
				SyncObject<CMessageResult> sMessageResult = CDispatcher.Instance.SendMessageAsync(popupConfirm);
				sMessageResult.Synchronize();
				CMessageResultConfirm action = (CMessageResultConfirm)sMessageResult.Result;
				_Confirmed = (action.Result == EResultConfirm.eYes);
			}

			// When this is the project's only measurement file, the user is asked to delete the
			// whole project folder instead of the single file.
			if (_Confirmed && _ObservedFolder.GetMeasurementFilesCount() == 1)
			{
				string[] argument = { _CurrentProject.Name };
				CMessageResultConfirm result =	CPopupHelper.ConfirmSync(	this, 
											CPopupId.Confirm_DeleteFolder,
											argument);

				if (result.Result == EResultConfirm.eYes)
				{
					ShowBusy();
					try
					{
						// set open folder to parent and values to default
						_ObservedFolder.FolderItem = (CItemFolder) _CurrentProject.Parent;
						_ObservedFolder.DeleteProject(_CurrentProject);
					}
					finally
					{
						HideBusy();
					}
				}
			}
			else if (_Confirmed) 
			{
				// Otherwise only the file is deleted, and the confirmation shows its display name
				// rather than its file name.
				string[] argument = { _CurrentMeasurement.DisplayName };
				CMessageResultConfirm result =	CPopupHelper.ConfirmSync(	this, 
					CPopupId.Confirm_DeleteFile,
					argument);

				if (result.Result == EResultConfirm.eYes)
				{
					ShowBusy();
					try
					{
						_ObservedFolder.DeleteMeasurementFile(_CurrentMeasurement.Name);
					}
					finally
					{
						HideBusy();
					}
				}
			}
		}

		//##ModelId=4256012C02B1
		private bool ContainsOpenFile(CItemProjectFolder p_ProjectFolder)
		{
			// no considerations necessary if no project is open
			if (_MeasurementFile == null)
			{
				// With no open file, no project can contain it.
				return false;
			}
			else
			{
				// A project with no items is loaded first so that the name comparison sees its
				// files; a project that is really empty is reloaded on every call.
				if (p_ProjectFolder.Items.Count == 0)
				{
					p_ProjectFolder.UpdateItems();
				}
				return (p_ProjectFolder.Items.Find(delegate(CItemBase item) { return _MeasurementFile.Name == item.Name; } ) != null);
			}
		}

		//##ModelId=425601270133
		private void ClearSnapshotFolder()
		{
			CPopupConfirm popupConfirm = new CPopupConfirm(this, CPopupId.Confirm_DeleteSnapshotFolder);
			SyncObject<CMessageResult> sMessageResult = CDispatcher.Instance.SendMessageAsync(popupConfirm);
			sMessageResult.Synchronize();
			CMessageResultConfirm action = (CMessageResultConfirm)sMessageResult.Result;
			// This confirmation goes ahead on OK, unlike the confirmations elsewhere, which check
			// for yes.
			if (action.Result == EResultConfirm.eOk)
			{
				bool _FolderDeleted = false;

				ShowBusy();
				try
				{
					_FolderDeleted = _ObservedFolder.DeleteSnapshotFolder();
				}
				finally
				{
					HideBusy();
					// Shown from the finally block, so the advice also appears when
					// DeleteSnapshotFolder throws, before the exception propagates.
					if (!_FolderDeleted)
					{
						CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_SnapshotFolderNotRemoved);
					}
				}
			}
		}
		
		//##ModelId=425601270096
		private void ClearSnapshot()
		{
			// Compares exact types, so a subclass of CItemSnapshot matches neither branch. A
			// snapshot needs confirmation; an error snapshot is deleted without one.
			if (_ObservedFolder.CurrentItem.GetType() == typeof(CItemSnapshot)
				&& CPopupHelper.AskUserConfirm(this) == EResultConfirm.eYes)
			{
				CItemSnapshot _Snapshot = (CItemSnapshot)_ObservedFolder.CurrentItem;

				ShowBusy();

				try
				{
					// WARNING: secure point removal is not possible with this generic method!
					_ObservedFolder.DeleteSnapshotOrSecurePoint(_Snapshot.SnapshotId);
				}
				finally
				{
					HideBusy();
				}
			}
			else if (_ObservedFolder.CurrentItem.GetType() == typeof(CItemMeasurementError))
			{
				CItemMeasurementError errorSnapshot = (CItemMeasurementError)_ObservedFolder.CurrentItem;
				
				_ObservedFolder.DeleteErrorSnapshot(errorSnapshot.ErrorId);
			}
		}

		//##ModelId=4256012C0273
		private void EditProjectName(CItemProjectFolder p_ProjectFolder)
		{
			string projectName = p_ProjectFolder.Name;

			// show dialog for new name
			CFileNameValidator val = new CFileNameValidator();
			CPopupData cp = new CPopupData(this, CPopupId.Data_ProjectFolderRename, projectName,  val, true);
			SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(cp);
			so.Synchronize();
			CMessageResultData res = (CMessageResultData)so.Result;
			if (res.IsValid)
			{
				// check if folder already exists
				if (_RootFolder.Exists(res.UserInput))
				{
					string[] _Folders = { res.UserInput };
					CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_FolderRenamingFailedAlreadyExists, _Folders);
				}
				else
				{
					_ObservedFolder.RenameItem(p_ProjectFolder.Name, res.UserInput);
				}
			}
		}

		//##ModelId=42E589DB01E5
		private void EditMeasurementFileDisplayName(string p_FileName)
		{
			string oldFileDisplayName = _ObservedFolder.GetItemDisplayName(p_FileName);

			// show dialog for new name
			IValidator val = new CFileNameValidator();
			CPopupData cp = new CPopupData(this, CPopupId.Data_EnterFileName, oldFileDisplayName, val, true);
			SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(cp);
			so.Synchronize();
			CMessageResultData res = (CMessageResultData)so.Result;
			// An unchanged name is ignored. If SetItemDisplayName returns false, the user is told
			// the name is already in use.
			if (res.IsValid && (oldFileDisplayName != res.UserInput))
			{
				string newFileDisplayName = res.UserInput;
				if (_ObservedFolder.SetItemDisplayName(p_FileName, newFileDisplayName))
				{
					// Also set name in the current opened file
					if (_MeasurementFile != null && _MeasurementFile.Name == p_FileName)
					{
						// Keeps the open file's display name in step with the renamed item.
						_MeasurementFile.DisplayName = newFileDisplayName;
					}
				}
				else
				{
					string[] argument = { newFileDisplayName };
					CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_RenameFailedFileAlreadyExits, argument);
				}
			}
		}

		//##ModelId=4222A3C3005F
		private void InitTools()
		{
			// Slots 0 to 9 are filled, each with its own icon number. Their order must match the
			// indices UpdateToolState uses.
			_Tools = new CAppTool[CAppTool.MaxTools];
			_Tools[0] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project0.png"),
										new ToolFunction(ToolExitFolder),
                                        _WorkItemQueue );
			_Tools[1] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project1.png"),
										new ToolFunction(ToolNew), 
                                        _WorkItemQueue );
			_Tools[2] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project2.png"),
										new ToolFunction(ToolMovePrev), 
                                        _WorkItemQueue );
			_Tools[3] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project3.png"), 
										new ToolFunction(ToolMoveNext), 
										_WorkItemQueue );
			_Tools[4] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project4.png"), 
										new ToolFunction(ToolOpen), 
										_WorkItemQueue );
			_Tools[5] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project5.png"), 
										new ToolFunction(ToolPreview),
                                        _WorkItemQueue);
			_Tools[6] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project6.png"), 
										new ToolFunction(ToolExport), 
                                        _WorkItemQueue);
			// No import tool exists on the Windows platform; the null slot is what UpdateToolState
			// checks for.
			_Tools[7] = ( CConfiguration.Instance.Platform.Name != "Windows" ) ?
						new CAppTool(	CImageLoader.Load(_ToolImagePath, "project7.png"), 
										new ToolFunction(ToolImport), 
                                        _WorkItemQueue) :
						null;
			_Tools[8] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project8.png"),
										new ToolFunction(ToolEditName), 
                                        _WorkItemQueue);
			_Tools[9] = new CAppTool(	CImageLoader.Load(_ToolImagePath, "project9.png"), 
										new ToolFunction(ToolClear), 
                                        _WorkItemQueue);
		}

		//##ModelId=42F1903203D3
		private void OpenMeasurementFile(CItemMeasurementFile p_MeasurementFileItem)
		{
			// A file is opened only if its application has any license type other than not
			// licensed. The load is a dispatcher message that is awaited before returning.
			if ( CLicenseManager.Instance.IsLicensedApplication(p_MeasurementFileItem.ApplicationID) != ELicenseType.eNotLicensed )
			{
				CMessageLoadMeasurementFile _CoreMessage = new CMessageLoadMeasurementFile(this,p_MeasurementFileItem);
				CDispatcher.Instance.SendMessageAsync(_CoreMessage).Synchronize();
			}
			else
			{
				// The not-licensed advice is shown from the work item queue rather than inline.
				_WorkItemQueue.QueueWorkItem("not licensed application advice", new WaitCallback(ShowNotLicensedAdvice), null);
			}
		}

		//##ModelId=428C215402B4
		private void NewProjectFolder()
		{
			// The root proposes the default name that the popup offers for editing.
			string projectName = _RootFolder.GetNextProjectName();

			// show dialog for new name
			CFileNameValidator val = new CFileNameValidator();

			CPopupData cp = new CPopupData(this,CPopupId.Data_NewProjectFolder, projectName,  val, true);
			SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(cp);
			so.Synchronize();
			CMessageResultData res = (CMessageResultData)so.Result;	
			if (res.IsValid)
			{
				// check if folder already exists
				if (_RootFolder.Exists(res.UserInput))
				{
					string[] _Folders = { res.UserInput };
					CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_FolderCreationFailedAlreadyExists, _Folders);
				}
				else
				{
					// add folder & set new folder
					projectName = res.UserInput;
					_ObservedFolder.AddNewProject(projectName, true);
				}
			}
		}


		/**
		 * Error callback methods for separate work item queue
		 */
		//##ModelId=42DCBA2B037F
		private void OnWorkItemError(string p_Name, Exception p_Exception)
		{
			_Logger.Error("error in disto controller work item [" + p_Name + "]!", p_Exception);
		}

		//##ModelId=4F8C40940125
		private CMessageResultImport AskUserFileToImport()
		{
            // Create a CItemImportFolder for path pointing on mass storage.
            string massStoragePath = Path.Combine(CConfiguration.Instance.Platform.MemoryStickMountPoint, "import");
            int maxFileSize = CConfiguration.Instance.SystemSettings.MaxDxfImportFileSize;
            CItemImportFolder importMasstorage =
                new CItemImportFolder("Import", null, massStoragePath, maxFileSize);
            if ( importMasstorage.IgnoredFilesCount > 0 )
            {
                // Integer division by 1,048,576 for the advice text, rounding down: 5,242,880
                // gives 5 and 3,000,000 gives 2.
                int maxFileSizeMo = maxFileSize / 1024 / 1024;
                string[] argument = { importMasstorage.IgnoredFilesCount.ToString(),
                                      maxFileSizeMo.ToString() };
			    CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_ImportFilesIgnored, argument);
            }

			// The selector lists the files of the folder built above; its result carries the
			// chosen path and a validity flag that ImportFile checks.
			CPopupImportSelector lPop = new CPopupImportSelector(this, "popups.import_dxf", importMasstorage);
			SyncObject<CMessageResult> syncObject = CDispatcher.Instance.SendMessageAsync(lPop);
			syncObject.Synchronize();
			CMessageResultImport ret = (CMessageResultImport)syncObject.Result;

			return ret;
		}

		// Ask the user to specify which is the target directory for export
		//##ModelId=4F99F0B90073
		private EFileLocation AskUserFileLocation()
		{
			EFileLocation _Location;

			CMessageResultGList msg = CPopupHelper.ShowGList(this, CPopupId.GList_ChooseExportLocation);

			// 0 selects the shared folder and 1 the stick. 2, or any other value, gives
			// NoLocation, which ToolExport treats as no export.
			switch (msg.Result)
			{
				case (EXPORT_LOCATION_CHOICE_STICK):
					_Location = EFileLocation.MemoryStick;
					break;

				case (EXPORT_LOCATION_CHOICE_USBSHARE):
					_Location = EFileLocation.SharedFolder;
					break;

				default:
					_Location = EFileLocation.NoLocation;
					break;
			}

			return _Location;
		}

		//##ModelId=42D41F3101E2
		private void ShowNotLicensedAdvice(object p_state)
		{
			// show license advice 
			CDispatcher.Instance.SendMessageAsync(new CPopupAdvice(this, String.Empty, CPopupId.Advice_NotLicensedApp)).Synchronize();
		}

        private void ShowBusy()
        {
            // Creates a new progress and stores it, together with the popup's sync object, for
            // HideBusy. The popup is sent without waiting.
            _Progress = new CObservedProgress(EProgressType.Busy);
            CPopupProgress _PopupProgress = new CPopupProgress(this, string.Empty, string.Empty, _Progress);

            _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(_PopupProgress);
        }

        /// <summary>
        /// Completes the stored progress and waits for the popup to close. A call with no ShowBusy
        /// before it throws, because both fields are still null.
        /// </summary>
        private void HideBusy()
        {
            // set terminator to end
            _Progress.NotifyCompleted();

            // wait for completion
            _ProgressSyncObj.Synchronize();
        }
	}
}
