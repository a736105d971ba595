/*
 * Looks on removable or local storage for a newer application build, a signed texts file, fonts
 * and a platform package, and installs them. Before each install it asks the user, and once an
 * install starts it requests a restart. CheckUpdates runs the stages in a fixed order: a software
 * install that has started ends the pass; otherwise fonts are copied, and then texts and platform
 * are tried. All stages share _Platform, _UpdateLocation and _UpdateSourcePath, so both Set
 * methods must run before any stage, and they share _Cancelled, which records a declined
 * confirmation. The background entry points queue work on the thread pool and log failures instead
 * of throwing them.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Platform;
using CyleNor.Core.Messaging;

using CyleNor.Application.Common;

using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

namespace CyleNor.Application.MainController
{
    class CUpdateController
    {
		#region Constants

		/// <summary>
		/// Opened in the default browser on Windows when nothing was installed, nothing was
		/// cancelled and the host is reachable.
		/// </summary>
		private const string _AlrinorMyWorldAddress = "https://myworld.vendor.example/irj/portal";		
		/// <summary>
		/// Passed to UpdateFonts to select which files in the update folder count as fonts.
		/// </summary>
		private const string _FontExtension       = ".ttf";

		#endregion

		#region Private Members

		/// <summary>
		/// Supplies the Logger, the busy indicator and the WorkItemQueue used by the popups.
		/// </summary>
		private CMainController _Parent;

		private IPlatform _Platform;
		/// <summary>
		/// Relative folder from the user settings, combined with the location's import/export root
		/// by each stage.
		/// </summary>
		private string _UpdateSourcePath;
		/// <summary>
		/// First set by SetUpdateLocation, then overwritten through the out parameter in
		/// GetNewVersion, so later stages read from whatever location that call reports.
		/// </summary>
		private EFileLocation _UpdateLocation;

		/// <summary>
		/// Reset at the start of each CheckUpdates pass, and set when the user declines a
		/// confirmation, so that no "not found" popup follows a refusal.
		/// </summary>
		private bool _Cancelled;

		#endregion

		#region Construction
		
		public CUpdateController( CMainController p_Parent )
		{
            _Parent = p_Parent;
		}

		#endregion

		#region Internal Methods
		
		internal void CheckUpdates( bool p_IncludeMassStorage, bool p_PopupWhenNotFound )
		{
			_Parent.Logger.Debug( "Check for updates..." );
			_Platform = CConfiguration.Instance.Platform;
			_Cancelled = false;

			SetUpdateLocation();
			SetUpdateSourcePath();

			// A true result means shutdown has already been requested, so none of the later stages
			// run.
			if( UpdateSoftware( p_IncludeMassStorage ) == false )
			{
				InstallFonts();

				// The && short-circuits: if a texts install starts, the platform is never checked,
				// and the popup branch is reached only when neither stage installed and nothing
				// was cancelled.
				if( UpdateTexts() == false && UpdatePlatform( false ) == false && _Cancelled == false )
				{
					if( p_PopupWhenNotFound )
					{
						// Compares the platform name exactly, so any other name falls back to the
						// advice popup.
						if( CConfiguration.Instance.Platform.Name == "Windows" && IsMyWorldReachable() )
						{
							// open the online portal with the default browser
							Process.Start( _AlrinorMyWorldAddress );
						}
						else
						{
							PopupNoUpdateFound();
						}
					}
				}
			}
		}

		/// <summary>
		/// Any exception from the reachability check counts as unreachable, and the busy indicator
		/// is hidden in every case.
		/// </summary>
		private bool IsMyWorldReachable()
		{
			_Parent.ShowBusy();

			bool isReachable = false;

			try
			{
				isReachable = CConfiguration.Instance.Platform.IsReachable( "www.vendor.example" );
			}
			catch( Exception )
			{
				isReachable = false;
			}
			finally
			{
				_Parent.HideBusy();
			}

			return isReachable;
		}

		/// <summary>
		/// Queued so that startup is not blocked; mass storage is included and no popup appears
		/// when nothing is found.
		/// </summary>
		internal void CheckUpdatesAtFirstBoot()
		{
			ThreadPool.QueueUserWorkItem( new WaitCallback( this.CheckUpdatesAsync ) );
		}

		/// <summary>
		/// Exceptions are caught here because an unhandled exception on a thread-pool thread ends
		/// the process.
		/// </summary>
		private void CheckUpdatesAsync( object p_State )
		{
			try
			{
				CheckUpdates( true, false );
			}
			catch( Exception ex )
			{
				_Parent.Logger.Error( "Check updates async failed", ex );
			}
		}

		private void SetUpdateLocation()
		{
			// By default, look for updates on memory stick
			_UpdateLocation = ( _Platform.HasMemoryStick ? EFileLocation.MemoryStick : EFileLocation.Local );
		}

		/// <summary>
		/// Checks only for a platform package: if none is found, the user gets the manual-update
		/// advice without waiting; if one is found, the install runs in the background without
		/// confirmation.
		/// </summary>
		internal void UpdatePlatformAutomatically()
		{
			_Platform = CConfiguration.Instance.Platform;

			SetUpdateLocation();
			SetUpdateSourcePath();

			string pathName = Path.Combine( _Platform.GetImportExportPath( _UpdateLocation ), _UpdateSourcePath );
			string filePathName;
			string platformFileVersion = _Platform.GetNewPlatformVersion( _UpdateLocation, pathName, out filePathName );

			if( platformFileVersion == null )
			{
				PopupUpdatePlatformManually();
			}
			else
			{
				ThreadPool.QueueUserWorkItem( new WaitCallback( this.UpdatePlatformAsync ) );
			}
		}

		/// <summary>
		/// The advice popup is synchronous, so the silent install starts only after it is
		/// dismissed.
		/// </summary>
		private void UpdatePlatformAsync( object p_State )
		{
			CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_UpdatePlatformAutomatic );
			
			try
			{
				UpdatePlatform( true );
			}
			catch( Exception ex )
			{
				_Parent.Logger.Error( "Plattform update failed", ex );
			}
		}

		private void SetUpdateSourcePath()
		{
			_UpdateSourcePath = CConfiguration.Instance.UserSettings.UpdatePath;
		}

		private void PopupNoUpdateFound()
		{
			CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_NoSoftwareVersionFound );
		}

		private void PopupInvalidLanguageFile()
		{
			CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_InvalidTextsFile );
		}

		private void PopupUpdatePlatformManually()
		{
			CPopupHelper.ShowAdviceAsync( _Parent.WorkItemQueue, this, CPopupId.Advice_UpdatePlatformManual );
		}

		/// <summary>
		/// Returns true only after ChangeVersion and SetVersionInfo have succeeded and shutdown was
		/// requested. Any failure, including a version string that Version cannot parse, is logged
		/// and shown as an error popup, and the method returns false.
		/// </summary>
		private bool UpdateSoftware( bool p_IncludeMassStorage )
		{
			bool installInProgress = false;

			try 
			{
				string newVersion = GetNewVersion( p_IncludeMassStorage );

				if( string.IsNullOrEmpty( newVersion ) == false )
				{
					Version newVersionObject = new Version( newVersion );
					Version curVersionObject = Assembly.GetExecutingAssembly().GetName().Version;

					string curVersion = curVersionObject.ToString();

					if( CVersionComparer.IsUpdateAllowed( newVersionObject ) )
					{
						CPopupConfirm confirm = new CPopupConfirm( this, String.Empty, CyleNor.Core.Messaging.CPopupId.Confirm_StartChangeSoftwareVersion, new string[] { curVersion, newVersion } );
						CMessageResultConfirm result = (CMessageResultConfirm)CDispatcher.Instance.SendMessageAsync( confirm ).Synchronize();
						
						if( result.Result != EResultConfirm.eNo )
						{
							// Start update
							_Parent.ShowBusy();

							try 
							{
								// set new version so that someone polling will not get the same version
								_Platform.ChangeVersion( curVersion, newVersion, _UpdateLocation, _UpdateSourcePath );
								_Platform.SetVersionInfo( "Main", newVersion, curVersion );
								installInProgress = true;
								CConfiguration.Instance.Statistics.Save();
								_Platform.Shutdown( true );	
							}
							catch
							{
								// Restore old version number
								_Platform.SetVersionInfo( "Main", curVersion );
								// The version info is first restored to the current build, then
								// the rethrow reaches the outer catch, which logs it and shows an
								// error popup.
								throw;
							}
							finally
							{
								_Parent.HideBusy();
							}
						}
						else
						{
							_Cancelled = true;
						}
					}
					else
					{
						_Parent.Logger.Debug( "   ...no newer update software version found" );
					}
				}
				else
				{
					_Parent.Logger.Debug( "   ...no update software version found" );
				}
			}
			catch( Exception ex ) 
			{
				_Parent.Logger.Error( "Software update failed!", ex );
				
				// Send error popup
				CDispatcherMessage message = new CPopupError( this, "error", 0, ex.Message );
				CDispatcher.Instance.SendMessageAsync( message ).Synchronize();
			}

			return installInProgress;
		}

		/// <summary>
		/// Writes _UpdateLocation directly, which is why InstallFonts, UpdateTexts and
		/// UpdatePlatform may look somewhere other than SetUpdateLocation chose.
		/// </summary>
		private string GetNewVersion( bool p_IncludeMassStorage )
		{
			_Parent.ShowBusy();

			try
			{
				return _Platform.GetNewVersion( p_IncludeMassStorage, out _UpdateLocation, _UpdateSourcePath );
			}
			finally
			{
				_Parent.HideBusy();
			}
		}

		/// <summary>
		/// Font failures are only logged and do not stop the texts and platform stages.
		/// </summary>
		private void InstallFonts()
		{
			_Parent.ShowBusy();

			try
			{
				string sourcePath = Path.Combine( _Platform.GetImportExportPath( _UpdateLocation ), _UpdateSourcePath );
				CConfiguration.Instance.Platform.UpdateFonts( _UpdateLocation, sourcePath, _FontExtension );
			}
			catch( Exception ex )
			{
				_Parent.Logger.Error( "Failed to install fonts", ex );
			}
			finally
			{
				_Parent.HideBusy();
			}
		}

		private bool UpdateTexts()
		{
			bool installInProgress = false;

			try 
			{
				string sourcePathName = Path.Combine( _Platform.GetImportExportPath( _UpdateLocation ), _UpdateSourcePath );
				string textsFilePath = Path.Combine( sourcePathName, "Texts.csv" );

				_Parent.Logger.Debug( String.Format( "Check for new texts file {0}...", textsFilePath ) );

				// Without Texts.csv in the update folder, the method returns false and the
				// platform stage runs next.
				if( CConfiguration.Instance.Platform.FileExists( _UpdateLocation, textsFilePath ) )
				{
					_Parent.Logger.Debug( "   ...check signature..." );
					
					long textsHashCode;

					_Parent.ShowBusy();
					bool isContentSignatureValid;
					try
					{
						isContentSignatureValid = CTextDictionary.CheckLocalizationFile( _UpdateLocation, textsFilePath, out textsHashCode );
					}
					finally
					{
						_Parent.HideBusy();
					}

					if( isContentSignatureValid )
					{
						// An equal hash means these texts are already installed, so nothing is
						// asked and false is returned.
						if( textsHashCode != CLocalization.Instance.TextsHashCode )
						{
							CMessageResultConfirm result = CPopupHelper.ConfirmSync( this, CPopupId.Confirm_InstallLanguages );

							// Only eCancel declines; any other answer installs the file and
							// restarts.
							if( result.Result != EResultConfirm.eCancel )
							{
								_Parent.Logger.Info( "Install new texts file" );
								CConfiguration.Instance.Platform.UpdateTextsFile( _UpdateLocation, textsFilePath, @"./popups/Texts.csv" );
								installInProgress = true;
								CConfiguration.Instance.Statistics.Save();
								_Platform.Shutdown( true );
							}
							else
							{
								_Cancelled = true;
							}
						}
					}
					else
					{
						// A file that fails the signature check is never installed, and _Cancelled
						// stays unchanged.
						_Parent.Logger.Warn( "Invalid texts file!" );
						PopupInvalidLanguageFile();
					}


				}
				else
				{
					_Parent.Logger.Debug( "   ...no new texts file found" );
				}
			}
			catch( Exception ex )
			{
				_Parent.Logger.Error( "Updating Texts.csv failed!", ex );
			}

			return installInProgress;
		}

		/// <summary>
		/// With p_Silently the confirmation is skipped, as in the automatic path.
		/// </summary>
		private bool UpdatePlatform( bool p_Silently )
		{
			_Parent.Logger.Debug( "Check for new platform..." );
			string platformFilePathName;
			string platformVersion = CConfiguration.Instance.Platform.GetNewPlatformVersion( _UpdateLocation, _UpdateSourcePath, out platformFilePathName );
			bool   installInProgress = false;

			if( string.IsNullOrEmpty( platformVersion ) == false )
			{
				_Parent.Logger.Debug( String.Format( "New platform version {0} found in file {1}", platformVersion, platformFilePathName ) );

				bool doUpdate;

				if( p_Silently == true )
				{
					doUpdate = true;
				}
				else
				{
					CMessageResultConfirm result = CPopupHelper.ConfirmSync( this, CPopupId.Confirm_InstallPlatform, new string[] { "15" } );
					// Only eCancel declines, which sets _Cancelled.
					doUpdate = ( result.Result != EResultConfirm.eCancel );
				}

				if( doUpdate )
				{
					_Parent.ShowBusy();

					try 
					{
						// If UpdatePlatform returns false, no restart is requested and false is
						// returned.
						if( CConfiguration.Instance.Platform.UpdatePlatform( _UpdateLocation, platformFilePathName ) )
						{
							installInProgress = true;

							// restart
							_Platform.Shutdown( true );	
						}
					}
					catch
					{
						_Parent.Logger.Error( "Install platform failed" );
						installInProgress = false;
					}
					finally
					{
						_Parent.HideBusy();
					}
				}
				else
				{
					_Cancelled = true;
				}
			}
			else
			{
				_Parent.Logger.Debug( "No new platform found" );
			}

			return installInProgress;
		}

		#endregion
	}
}

namespace CyleNor.Application.MainController
{
	internal enum EConnectionResult
	{
		Connected,
		TcpFailed,
		SensorNotReady,
		NotConnected
	}
}

namespace CyleNor.Application.MainController
{
	public enum EStartupControllerState
    {
        eReady
    }
}

namespace CyleNor.Application.MainController
{
	public enum EReferenceHeightControllerState
    {
        eMissingReference,
        eWaitingForReferenceMeasurement,
        eReferenceOk
    }
}

namespace CyleNor.Application.MainController
{
	internal enum ESecureStationControllerState
	{
		Ready,
		WaitingForSecurePointMeasurement
	}
}

namespace CyleNor.Application.MainController
{
	internal enum ECalibrateSensorControllerState
	{
		Ready,
		WaitingForMeasurement
	}
}

namespace CyleNor.Application.MainController
{
	internal enum EAnalizeGridSensorControllerState
	{
		Ready,
		WaitingForMeasurement
	}
}

namespace CyleNor.Application.MainController
{
	/// <summary>
	/// Members have no explicit values, so they take 0 to 4 in declaration order.
	/// </summary>
	internal enum EStationingState
    {
        Ready,
        Starting,
        WaitingForTagetMeasurement,
        TargetingSecurePoints,
        WaitingForUserDecision
    }
}
