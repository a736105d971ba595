/*
 * Runs a station relocation. Start checks that enough secure points are loaded, asks for a
 * tolerance and opens the first target selection. Each measurement arrives through
 * ProcessDistMeasurement or ProcessHiddenPointBuilder and goes to AddTargetMeasurement, which
 * validates from the second point on and then asks for another target or calls CompleteStationing.
 * _SecurePoints and _MeasuredPoints are parallel lists: index i of one belongs to index i of the
 * other, so adds and removals must always touch both. _PopupTerminator is shared between the
 * popups and HandleSensorMoved, which completes it to close an open popup before aborting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using log4net;

using CyleNor.Core.Localization;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.GeoModel.Persistence;
using CyleNor.GeoModel.Common;

using CyleNor.Application.Common;

using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.MainController
{
	internal class CStationRelocationController : CStationingControllerBase, ISpecialController
	{
		#region Private Members

			/// <summary>
			/// Project secure points not yet used in this relocation. UpdateUnusedSnapshotFolder
			/// rebuilds it, and it is the folder the selector popup shows.
			/// </summary>
			private CItemSecurePointFolder    		_UnusedSecurePointFolder;
			/// <summary>
			/// Administration secure points not yet used. It is inserted as the first item of
			/// _UnusedSecurePointFolder only while non-empty, and its count decides whether
			/// AddTargetMeasurement offers more measurements.
			/// </summary>
			private CItemAllSecurePointFolder 		_AllUnusedSecurePointFolder;
			/// <summary>
			/// Terminator of the currently open popup. If a popup returns without a valid result
			/// and this is null, HandleSensorMoved has already completed and cleared it.
			/// </summary>
			private CObservedTerminator		  		_PopupTerminator;

		#endregion 

		#region Construction
		
			public CStationRelocationController( IWorkItemQueue p_WorkItemQueue, CCommonSliderValues p_CommonSliderValues, ILog p_Logger )
			:	base( p_WorkItemQueue, p_CommonSliderValues, p_Logger )
			{
			}

		#endregion

		#region ISpecialController Members

			public string Name
			{
				get { return "STATIONRELOCATION"; }
			}

			public override int RequiredSpCount
			{
				// Start aborts with an advice when fewer points than this are loaded.
				get { return 3; }
			}

			public override void Start()
			{
				// Ignored unless idle. Starting keeps HandleSensorMoved from reacting before
				// targeting begins.
				if (_State != EStationingState.Ready) return;
				
				_State = EStationingState.Starting;

				DisposeSecurePointFolder();
				
				int length = LoadSecurePointFolder();

				if (length < RequiredSpCount) 
				{
					CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoSecurePoints);
					Abort();
					return;
				}

				// UserAskTolerance returns 0 when the slider result is not valid, which ends in
				// Abort.
				double tolerance = UserAskTolerance();

				if (tolerance > 0)
				{
					_Tolerance = tolerance;
					CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_StationCheckRelocation);
					// Fresh lists so points from an earlier relocation are never paired with new
					// measurements.
					_MeasuredPoints = new List<CSensorPoint>();
					_SecurePoints = new List<CSecurePoint>();
					_SupposedSensorLocation = null;
					UserSelectAndMeasureTarget();
				}
				else
				{
					Abort();
				}
			}

			protected override double UserAskTolerance()
			{
				_PopupTerminator = new CObservedTerminator();
				
				CTaggedValueCollection tolerValues = _CommonSliderValues.GetStationingToleranceCollection();
				CPopupSlider selector = new CPopupSlider( this, CPopupId.Slider_StationingAccuracy, 2, tolerValues );

				CMessageResultSlider result = (CMessageResultSlider)CDispatcher.Instance
																				.SendMessageAsync(selector)
																				.Synchronize();
				double tolerance = 0;
				if( result.IsValid ) 
				{
					// result.Value is an index into the tagged values; the tolerance is the value
					// stored at that index.
					tolerance = tolerValues.TaggedValues[result.Value].Value;
				}

				return tolerance;
			}

			public override bool ProcessDistMeasurement( CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor )
			{			
				_Sensor = p_Sensor;

				// The state is set before AddTargetMeasurement opens its popups, so a sensor move
				// during them leads to an abort.
				_State = EStationingState.WaitingForUserDecision;
				NotifyStateChanged();
				
				// The response result is cast to CSensorPoint, the same type the hidden point path
				// gets from ToSensorPoint. Returning true marks the measurement as handled.
				AddTargetMeasurement( p_MeasurementFile, (CSensorPoint)p_Response.Result );

				return true;
			}

			public override bool ProcessHiddenPointBuilder( CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_Builder, CSensorInterface p_Sensor )
			{			
				_Sensor = p_Sensor;

				_State = EStationingState.WaitingForUserDecision;
				NotifyStateChanged();
				
				AddTargetMeasurement( p_MeasurementFile, p_Builder.ToSensorPoint() );

				return true;
			}

			public bool ProcessDelayedCommand( object p_Parameter )
			{
				return false;
			}

			public void HandleSensorMoved()
			{
				// Only a move during targeting or a user decision cancels. Moves while Starting or
				// Ready are ignored.
				if( _State != EStationingState.Starting && _State != EStationingState.Ready )
				{
					CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationCancelledByUser );
					
					// Completing the terminator closes the waiting popup. Clearing it tells the
					// code behind that popup the close came from here, not from the user.
					if( _PopupTerminator != null )
					{
						_PopupTerminator.NotifyCompleted();
						_PopupTerminator = null;
					}
					
					Abort();
				}
			}

		#endregion

		#region Private functions

			protected void AddTargetMeasurement( CMeasurementFile p_MeasurementFile, CSensorPoint p_SensorPoint )
			{
				// Pairs the secure point chosen for this target (_CurrentSecurePoint) with its
				// measurement. The unused folders are rebuilt at once so this point is no longer
				// offered.
				_SecurePoints.Add( _CurrentSecurePoint );
				_MeasuredPoints.Add( p_SensorPoint );
				UpdateUnusedSnapshotFolder();

				// With a single measurement there is nothing to validate yet, so the result
				// defaults to OneSolution.
				EStationingResult result = EStationingResult.OneSolution;
				bool[] used = null;
				
				if( _MeasuredPoints.Count > 1 )
				{
					// ValidateStationing gives one used flag per pair. RemoveUnusedSecurePoints
					// drops at most one unused pair per call.
					result = _FreeStation.ValidateStationing( CSecurePoint.GetSecureModelPoints( _SecurePoints ), _MeasuredPoints.ToArray(), _Tolerance, out _SupposedSensorLocation, out used );
					RemoveUnusedSecurePoints( used );
				}

				if( result == EStationingResult.OneSolution )
				{
					// Blendet bei einer Datenbank mit mehr unbenutzten SP den dritten Dialog aus
					if( _MeasuredPoints.Count < _MinMeasurementCount )
					{
						_PopupTerminator = new CObservedTerminator();
						CMessageResultConfirm measMore = CPopupHelper.ConfirmSync( this, CPopupId.Confirm_MeasureSecurePoint, _PopupTerminator );
										
						if( measMore.Result == EResultConfirm.eNo )
						{
							if( _PopupTerminator != null )
							{
								UserCancelRelocation();
								_PopupTerminator = null;
								return;
							}							
						}
						else
						{
							UserSelectAndMeasureTarget();
							return;						
						}
					}
					else if( _MeasuredPoints.Count < _MaxMeasurementCount && _AllUnusedSecurePointFolder.Items.Count > 0)
					{
						CMessageResultConfirm measMore = CPopupHelper.ConfirmSync( this, CPopupId.Confirm_AccuracyOkMeasureMore, _PopupTerminator );
										
						if( measMore.Result == EResultConfirm.eNo )
						{
							if( _PopupTerminator != null )
							{
								UserCancelRelocation();
								return;
							}
						}
						else if( measMore.Result == EResultConfirm.eCancel )
						{
							CompleteStationing( result );
							return;
						}
						else
						{
							UserSelectAndMeasureTarget();
							return;
						}
					}
					else 
					{
						// Maximum reached or no unused administration points left, so the
						// stationing is finished.
						CompleteStationing( result );
						return;
					}
				}
				else
				{
					CompleteStationing( result );
					return;
				}
			}


			/// <summary>
			/// Finds the first false flag and removes that pair. Example: used = {true, false,
			/// true} gives count 1, so index 1 is removed and the advice shows "2" as a 1-based
			/// position. If all flags are true, nothing changes.
			/// </summary>
			private void RemoveUnusedSecurePoints( bool[] p_Used )
			{
				int length = p_Used.Length;
				int count = 0;
				while( ( count < length ) && ( p_Used[count] ) ) count++;

				if( count < p_Used.Length )
				{
					_SecurePoints.RemoveAt( count );
					_MeasuredPoints.RemoveAt( count );
					string[] paramList = 
					{
						(count + 1).ToString( CultureInfo.InvariantCulture )
					};
					CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationSpRemoved, paramList );
				}
			}

			protected override void CompleteStationing( EStationingResult p_ValidationResult )
			{
				// Ready is set first so the controller can start again whether or not the
				// calculation succeeds.
				_State = EStationingState.Ready;

				if( p_ValidationResult == EStationingResult.OneSolution )
				{
					// no measurement - stationing only

					// stationing calculation based on free station
					CModelPoint[] selectedSPs = CSecurePoint.GetSecureModelPoints( _SecurePoints );
					CSensorPoint[] measuredSPs = _MeasuredPoints.ToArray();
					CSensorLocation currentSensorLocation = _MainController.MeasurementFile.CurrentSensorLocation;

					CSensorLocation newLocation = null;
					ResidualT[] spResiduals = null;
					ResidualT[] distResiduals = null;
					ResidualT[] cpResiduals = null;

					// The free station is computed again on the validated pairs. Its own result,
					// not the validation result, decides success.
					EStationingResult newValidationResult = _FreeStation.CalcFreeStation( selectedSPs
																						, measuredSPs
																						, _Tolerance
																						, out newLocation
																						, out spResiduals
																						, out distResiduals
																						, out cpResiduals );

					if( newValidationResult == EStationingResult.OneSolution )
					{
						// set serial number
						newLocation.SensorSerialNumber = Sensor.SensorData.SerialNumber;

						// show relocation success message
						bool isSensorlocationAvaible = ( currentSensorLocation != null );

						// The difference advice needs a previous location, but the stationing is
						// saved either way.
						if( isSensorlocationAvaible )
						{
							// calculate difference between sensor locations
							CVector deltaVector = new CVector( currentSensorLocation.Location, newLocation.Location );

							// Horizontal distance from the east and north deltas, e.g. 3 and 4
							// give 5. deltaHeight is signed, new minus current.
							double deltaHorDist = Math.Sqrt( deltaVector.DeltaEast * deltaVector.DeltaEast + deltaVector.DeltaNorth * deltaVector.DeltaNorth );
							double deltaHeight = newLocation.Location.H - currentSensorLocation.Location.H;

							string deltaHorDistFormatted = CLocalization.Instance.Units.GetFormattedValue( deltaHorDist, EResultValueType.eDistance );
							string deltaHeightFormatted = CLocalization.Instance.Units.GetFormattedValue( deltaHeight, EResultValueType.eDistance );

							string[] paramList = 
							{
								deltaHorDistFormatted,
								deltaHeightFormatted
							};

							CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationSuccess, paramList );
						}


						SaveStationing(EStationingType.RelocateStation, currentSensorLocation, newLocation, true );

						CConfiguration.Instance.Statistics.CounterStationRelocationsAdd();

						DisposeSecurePointFolder();

						CPopupHelper.ShowFlashSync( this, CPopupId.Flash_Success );
					}
					else
					{
						CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationFailed );
					}
				}
				else
				{
					CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationFailed );
				}
			}

			protected override CSecurePoint UserAskForSecurePoint()
			{
				_PopupTerminator = new CObservedTerminator();
				
				CSecurePoint securePoint = null;
				bool cancelled = false;
				
				// update unused secure point snapshot folder
				UpdateUnusedSnapshotFolder();
				
				// Loops until a point is picked or the user confirms the cancel. Answering
				// anything but eYes shows the selector again.
				while( ( securePoint == null ) && ( cancelled == false ) )
				{
					// show secure point selection popup
					CPopupSecurePointSelector selector = new CPopupSecurePointSelector( this, "popups.secure_point", _UnusedSecurePointFolder, _PopupTerminator );
					CMessageResultSecurePoint result = (CMessageResultSecurePoint)CDispatcher.Instance.SendMessageAsync( selector ).Synchronize();

					if( result.IsValid )
					{
						_PopupTerminator = null;
						securePoint = _ProjectRoot.LoadSecurePoint( result.SecurePointId );
					}
					else
					{
						// A terminator still set means the user closed the popup, so a cancel
						// confirmation is asked. Null means HandleSensorMoved ended it, which
						// cancels without asking.
						if( _PopupTerminator != null )
						{
							CMessageResultConfirm on = CPopupHelper.ConfirmSync( this, CPopupId.Confirm_CancelStationRelocate );
							
							_PopupTerminator = null;
							
							if( on.Result == EResultConfirm.eYes )
							{
								cancelled = true;
							}
						}
						else
						{
							cancelled = true;
						}
					}
				}
				
				return securePoint;
			}

			private bool IsUsed( string p_ShortSecurePointId )
			{
				// Points are matched by short id, not by object identity.
				foreach( CSecurePoint sp in _SecurePoints )
				{
					if( sp.GetShortId() == p_ShortSecurePointId )
					{
						return true;
					}
				}

				return false;
			}

			private void UpdateUnusedSnapshotFolder()
			{
				// Both folders are cleared and refilled on every call, so they always reflect the
				// current _SecurePoints.
				_Logger.Debug( "Update unused secure point folder..." );				
				
				// ensure unused secure point folder
				if( _UnusedSecurePointFolder == null )
				{
					_UnusedSecurePointFolder = new CItemSecurePointFolder( "unusedSecurePoints", null );
				}
				else
				{
					// clear old items
					_UnusedSecurePointFolder.Items.Clear();
				}

				// ensure unused virtual snapshot root
				if( _AllUnusedSecurePointFolder == null )
				{
					_AllUnusedSecurePointFolder = new CItemAllSecurePointFolder( "allUnusedSecurePoints", _UnusedSecurePointFolder, null );
				}
				else
				{
					// clear old items
					_AllUnusedSecurePointFolder.Items.Clear();
				}

				_UnusedSecurePointFolder.Items.AddRange( GetUnusedSecurePoints( _SecurePointFolder ) );
				_AllUnusedSecurePointFolder.Items.AddRange( GetUnusedSecurePoints( _AllSecurePointFolder ) );
				
				if( _AllUnusedSecurePointFolder.Items.Count > 0 )
				{
					_UnusedSecurePointFolder.Items.Insert( 0, _AllUnusedSecurePointFolder );
				}

				_Logger.Debug( "...update unused secure point folder completed" );
			}

			private List<CItemBase> GetUnusedSecurePoints( CItemAllSecurePointFolder p_SecurePointFolder )
			{
				List<CItemBase> result = new List<CItemBase>();
				
				// Only CItemSecurePoint items are kept. Sub-folders and other items of the source
				// folder are dropped.
				foreach( CItemBase item in p_SecurePointFolder.Items )
				{
					if( item is CItemSecurePoint && !IsUsed( ( (CItemSecurePoint)item ).GetShortId() ) )
					{
						result.Add( item );
					}
				}
				
				return result;
			}

			private void UserCancelRelocation()
			{
				// Shows the same advice a sensor move shows, then aborts.
				CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_RelocationCancelledByUser );
				Abort();
			}

		#endregion
	}
}
