/*
 * Defines the scan engine's state machine, its commands, its sensor actions, its error table and
 * its public interface. StartRoomScan on CScanEngineInterface stores the scan inputs in the
 * implementation and queues a command. From Ready the machine goes through StartingRoomScan and
 * PreparingMeasurement into a loop: CalculatingTarget places the next point one step along the
 * supposed wall and starts positioning, Measuring records a trial from action 1,
 * CheckingMeasurement accepts it or halves the step near a corner, and CheckingConditions limits
 * the number of trials. A failed measurement goes through RecordingError, which snaps an image,
 * stores an error measurement and continues with a longer step. Stop and skip requests only set
 * flags; Measuring acts on them, and PreparingMeasurement ends the scan once the swept angle
 * closes a full turn.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Targeting.ScanEngine
{
    /// <summary>
    /// Base of all scan states; every command throws ExceptionInvalidState with the context ID
    /// unless a subclass overrides it.
    /// </summary>
    internal abstract class CStateScanEngine : SubsystemState
    {
        public virtual void StartRoomScan(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void StopScan(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
		}
		
        public virtual void SkipPoint(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }
	}

    /// <summary>
    /// Grouping base that adds no behaviour; Ready, StartingRoomScan, RecordingError,
    /// PreparingMeasurement and StoppingRoomScan derive from it directly, so they reject stop and
    /// skip.
    /// </summary>
    internal abstract class CStateProcessing : CStateScanEngine
    {
    }

    /// <summary>
    /// Reached when Measuring sees a stop request or PreparingMeasurement finds the turn complete;
    /// it raises ScanCompleting and returns to Ready so another scan can start.
    /// </summary>
    internal class CStateStoppingRoomScan : CStateProcessing
    {
        private static CStateStoppingRoomScan _Instance;
        public static CStateStoppingRoomScan Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Each concrete state keeps one shared instance; Instance is null until Create runs and
        /// again after Delete.
        /// </summary>
        public static void Create()
        {
            _Instance = new CStateStoppingRoomScan();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
            CScanEngineInterface Interface = (CScanEngineInterface)Impl.GetInterface();
            
            Impl.Logger.Info("Roomscan stopped");

            Interface.NotifyScanFinished();

            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    /// <summary>
    /// Grouping base for the lifecycle states Created and Terminated, which accept no scan command.
    /// </summary>
    internal abstract class CStateConfiguring : CStateScanEngine
    {
    }

    /// <summary>
    /// Reached from Ready on Shutdown; it overrides no command, so any later scan command throws.
    /// </summary>
    internal class CStateTerminated : CStateConfiguring
    {
        private static CStateTerminated _Instance;
        public static CStateTerminated Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateTerminated();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateTerminated()
        {
        }
    }

    internal class CStateStartingRoomScan : CStateProcessing
    {
        private static CStateStartingRoomScan _Instance;
        public static CStateStartingRoomScan Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateStartingRoomScan();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateStartingRoomScan()
        {
        }

        /// <summary>
        /// Resets all per-scan state so a new scan inherits nothing from the previous one; the
        /// start point becomes the first origin, and with PointsToSkip at zero the first step is
        /// one SampleDistance.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
            
            Impl.Logger.Info("Roomscan started");

            Impl.PointCounter = 0;
            Impl.LastValidPoint = Impl.StartPoint;
            Impl.SecondLastValidPoint = null;
            Impl.TemporaryAcceptedIteration = null;
            Impl.IterationPoints.Clear();
            Impl.StopScan = false;
            Impl.PointsToSkip = 0;
            Impl.TargetedDistance = Impl.SampleDistance;
            Impl.SkipPoint = false;
            // The first coverage check then compares against zero.
            Impl.AngleCompleted = 0;
            p_Context.ChangeState(CStatePreparingMeasurement.Instance);
        }
    }
    
    /// <summary>
    /// Commands cast the current state and call the matching method; a state that rejects the call
    /// throws, otherwise Execute reports true.
    /// </summary>
    internal class CCommandStartRoomScan : Command
    {
        public CCommandStartRoomScan(StateMachineContext p_Context) : base(p_Context)
        {
        }

        public override bool Execute(SubsystemState currentState)
        {
            CStateScanEngine Impl = (CStateScanEngine)currentState;

            Impl.StartRoomScan(_Context);

            return true;
        }
    }
	
    /// <summary>
    /// Routed to SkipPoint of the current state; only targeting states accept it.
    /// </summary>
    internal class CCommandSkipPoint : Command
	{
        public CCommandSkipPoint(StateMachineContext p_Context) : base(p_Context)
        {
        }

        public override bool Execute(SubsystemState currentState)
        {
            CStateScanEngine Impl = (CStateScanEngine)currentState;

            Impl.SkipPoint(_Context);

            return true;
        }
	}

    /// <summary>
    /// Routed to StopScan of the current state; only targeting states accept it.
    /// </summary>
    internal class CCommandStopScan : Command
	{
        public CCommandStopScan(StateMachineContext p_Context) : base(p_Context)
        {
		}

        public override bool Execute(SubsystemState currentState)
        {
            CStateScanEngine Impl = (CStateScanEngine)currentState;

            Impl.StopScan(_Context);

            return true;
        }

	}
	
    /// <summary>
    /// Accepts StartRoomScan and Shutdown; stop and skip throw here because no scan is running.
    /// </summary>
    internal class CStateReady : CStateProcessing
    {
        private static CStateReady _Instance;
        public static CStateReady Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateReady();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateReady()
        {
        }

        public override void Shutdown(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateTerminated.Instance);
        }

        public override void StartRoomScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateStartingRoomScan.Instance);
        }
    }

    /// <summary>
    /// In targeting states stop and skip only set flags on the context. They take effect when
    /// CStateMeasuring finishes its measurement, so a request never interrupts a step halfway.
    /// </summary>
    internal abstract class CStateTargeting : CStateProcessing
    {
        public override void StopScan(StateMachineContext p_Context)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
			Impl.StopScan = true;
		}

        public override void SkipPoint(StateMachineContext p_Context)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
            Impl.SkipPoint = true;
        }
	}

    internal class CStateCheckingConditions : CStateTargeting
    {
        private static CStateCheckingConditions _Instance;
        public static CStateCheckingConditions Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCheckingConditions();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateCheckingConditions()
        {
        }

        /// <summary>
        /// Allows another trial while the count is at most AutoscanMaxIterations. With a limit of
        /// 5, a sixth trial makes the point count as failed.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
            int Iterations = Impl.IterationPoints.Count;
            Impl.Logger.Info(string.Format("iteration {0}", Iterations));
            int MaxIterations = CConfiguration.Instance.SystemSettings.AutoscanMaxIterations;
            if(Iterations <= MaxIterations)
            {
				// From the third trial on, with two known points, it checks the best trial so far
				// for a corner.
				if(Iterations >= 3)
                {
                    CModelPoint check1 = null;
					CModelPoint check2 = null;
                    // After a temporary acceptance, the accepted trial becomes the newest point
                    // and LastValidPoint the one before it.
                    if(Impl.TemporaryAcceptedIteration == null)
                    {   
                        check1 = Impl.LastValidPoint.ModelPoint;
                        if(Impl.SecondLastValidPoint != null)
                        {
                            check2 = Impl.SecondLastValidPoint.ModelPoint;
                        }
                    }
                    else
                    {
                        check1 = Impl.TemporaryAcceptedIteration.ModelPoint;
                        check2 = Impl.LastValidPoint.ModelPoint;
                    }
                    CVector vDir = null;
                    if(check2 != null)
                    {
                        vDir = CVector.CrossProduct(new CVector(check2, check1), Impl.Plane.Normal);
                        CPlane supposedWall = new CPlane(check1, vDir);
                    }
                    if(vDir != null)
                    {
                        // Classifies only once per step; GetBestIteration is not null here because
                        // there are at least three trials.
                        if(Impl.CornerType == ECornerType.None)
                        {
                            CModelPoint model = Impl.GetBestIteration().ModelPoint;
                            Impl.CornerType = Impl.GetCornerType(check2, check1, model);
                        }
						// While a corner is known and the step is above AutoscanMaxDeviation, it
						// halves the step and drops the trials; a step of 0.4 with a limit of 0.05
						// becomes 0.2.
						if((Impl.CornerType != ECornerType.None) && (Impl.TargetedDistance > CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation))
                        {
                            Impl.TargetedDistance = Impl.TargetedDistance / 2;
                            Impl.IterationPoints.Clear();
                            Impl.Logger.Info(string.Format("Corner detected +++++++++++++++ Type={0}", Impl.CornerType.ToString()));	
                            Impl.Logger.Info(string.Format("                +++ TagetingDistance={0}", Impl.TargetedDistance));																					
                        }
                    }	
				}
                p_Context.ChangeState(CStateCalculatingTarget.Instance);
            }
            else
            {
                // Too many trials: an error measurement goes to the measurement file only
                // (RecordingError also adds to ScanBuilder). The next step grows by one sample:
                // PointsToSkip 0 to 1 with SampleDistance 0.5 gives 1.0.
                CMeasurementError measError = new CMeasurementError(39321u, 0u);
                Impl.MeasurementFile.AddMeasurement((CMeasurement)measError, false, true);
                Impl.PointsToSkip++;
                Impl.ResetWallFinding(false);

                p_Context.ChangeState(CStatePreparingMeasurement.Instance);
            }
        }
    }
	
	/// <summary>
	/// Unit identifier and error codes of this package; IdeTimeout evaluates to 10701.
	/// </summary>
	internal class ID
    {
        public const string Id = "CyleNor.Targeting.ScanEngine";
        public const uint IdeSystemInterfaceBase = 10700;
		
		// ESystemInterface
		/// <summary>	Timeout occured </summary>
        public const uint IdeTimeout                     = IdeSystemInterfaceBase + 1;
	}
	
	public class InternalErrorMessages
	{
		// Error messages for internal errors
		public const string Timeout = "Timeout occured";
	}
	
    /// <summary>
    /// Lazily created singleton, guarded by a lock on the type object; CScanEngineInterface
    /// registers it in InitInstance and unregisters it in ExitInstance.
    /// </summary>
    internal class CInternalErrorMessageTable : CErrorMessageTable
    {
        private static CInternalErrorMessageTable _Instance;
        public static CInternalErrorMessageTable Instance
        {
            get 
            {
                lock (typeof(CInternalErrorMessageTable))
                {
                    if (_Instance == null)
                    {
                        _Instance = new CInternalErrorMessageTable();
                    }
                }
                
                return _Instance;
            }
        }

        public override CErrorMessage[] GetErrorMessages()
        {
			// A new array is built on each call; it maps the timeout code to its text.
			CErrorMessage[] ts = new CErrorMessage[]
			{
                new CErrorMessage(ID.IdeTimeout, InternalErrorMessages.Timeout)
			};
			return ts;
        }

        public override EPackages GetPackageId()
        {
            return EPackages.ScanEngine;
        }

        public override string GetUnitId()
        {
            return ID.Id;
        }

        private CInternalErrorMessageTable()
        {
        }
    }
	
    internal class CStateMeasuring : CStateTargeting
    {
        private static CStateMeasuring _Instance;
        public static CStateMeasuring Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateMeasuring();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateMeasuring()
        {
        }

        /// <summary>
        /// Waits for the result of action 1 (polar measurement). If the wait ends for any other
        /// reason, it only logs a warning: Done is not called and no state change is made.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;

            CyleNor.Core.AsyncSubsystem.Action   action = p_Context.GetAction(1);
            SyncObject sync = action.GetServerSyncObj();

            EInterruptReason IR = p_Context.WaitOnActionDone(sync, 64u, 0);
            if (IR == EInterruptReason.ActionsDone)
            {
                CResponse response = (CResponse)sync.Result;
                action.Done();
                
                // The result is used only when it is valid and no flag is set; otherwise stop has
                // priority over skip, and skip over the error, so an error that meets a pending
                // request is not recorded.
                if (!response.IsError && !Impl.StopScan && !Impl.SkipPoint)
                {
					Impl.IterationPoints.Add(new CIterationPoint((CSensorPoint)response.Result, Impl.MeasurementFile.CurrentSensorLocation));
					p_Context.ChangeState(CStateCheckingMeasurement.Instance);
				}
				else
                {
                    if (Impl.StopScan)
                    {
                        p_Context.ChangeState(CStateStoppingRoomScan.Instance);
                    }
					else if (Impl.SkipPoint)
                    {
						// Skip: the flag is cleared and the step grows, for example PointsToSkip 1
						// to 2 with SampleDistance 0.5 gives 1.5. Unlike ResetWallFinding(false),
						// CornerType is kept.
						Impl.SkipPoint = false;
                        Impl.PointsToSkip++;
                        Impl.TargetedDistance = (Impl.PointsToSkip+1) * Impl.SampleDistance;
						Impl.IterationPoints.Clear();
						Impl.SecondLastValidPoint = null;
						Impl.TemporaryAcceptedIteration = null;
						p_Context.ChangeState(CStatePreparingMeasurement.Instance);
                    }
		            else
                    {
                        Impl.LastError = response.ErrorCode;
                        // The failed code is kept in LastError and action 2 (image snap) is handed
                        // to RecordingError.
                        p_Context.ChangeState(CStateRecordingError.Instance, p_Context.GetAction(2));
                    }
				}
            }
            else
            {
                Impl.Logger.Warn(string.Format("StateMeasuring - interrupt reason: {0}", Enum.GetName(typeof(EInterruptReason), IR)));
            }
        }
    }

    internal class CStateCheckingMeasurement : CStateTargeting
    {
        private static CStateCheckingMeasurement _Instance;
        public static CStateCheckingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCheckingMeasurement();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public CStateCheckingMeasurement()
        {
        }

        /// <summary>
        /// Evaluates the newest trial, which Measuring has just added, so the list is not empty.
        /// The origin points are chosen as in CheckingConditions.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
			CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
			int Iteration = Impl.IterationPoints.Count;
			CModelPoint check1 = null;
			CModelPoint check2 = null;
			if(Impl.TemporaryAcceptedIteration == null)
			{   
				check1 = Impl.LastValidPoint.ModelPoint;
				if(Impl.SecondLastValidPoint != null)
                {
                    check2 = Impl.SecondLastValidPoint.ModelPoint;
                }
			}
			else
			{
				check1 = Impl.TemporaryAcceptedIteration.ModelPoint;
                check2 = Impl.LastValidPoint.ModelPoint;
			}
			// The stored distances are used later: DistanceFromPlane is what GetBestIteration
			// ranks by.
			Impl.IterationPoints[Iteration-1].DistanceFromLastPoint = new CVector(check1, Impl.IterationPoints[Iteration-1].ModelPoint).Length;
			// Step 0.5 and a measured 0.53 give a deviation of 0.03, inside a limit of 0.05.
			double deltaDistance = Impl.IterationPoints[Iteration-1].DistanceFromLastPoint - Impl.TargetedDistance;
			double deltaPlane = Impl.Plane.GetDistance(Impl.IterationPoints[Iteration-1].ModelPoint);
			Impl.IterationPoints[Iteration-1].DistanceFromPlane = deltaPlane;
			Impl.Logger.Info(string.Format("Deviation from target distance={0}", deltaDistance.ToString("F3")));	
			Impl.Logger.Info(string.Format("Deviation from plane={0}", deltaPlane.ToString("F3")));
			double Allowed = CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation;
			bool Fit = false;
			if((Math.Abs(deltaDistance) < Allowed) && (Math.Abs(deltaPlane) < Allowed))
			{
				// With no corner known: when a second-last point exists, a straight continuation
				// fits, while a bend drops the trials and halves the step. Right after the start
				// or a reset, the trial fits without a corner test.
				if(Impl.CornerType == ECornerType.None)
				{
					if(Impl.SecondLastValidPoint != null)
					{
						Impl.CornerType = Impl.GetCornerType(Impl.SecondLastValidPoint.ModelPoint, Impl.LastValidPoint.ModelPoint, Impl.IterationPoints[Iteration-1].ModelPoint);
						if(Impl.CornerType == ECornerType.None)
						{
							Fit = true;
						}
						else
						{
							Impl.IterationPoints.Clear();
							Impl.TargetedDistance = Impl.TargetedDistance / 2;
							Impl.Logger.Info(string.Format("Corner detected +++++++++++++++ Type={0}", Impl.CornerType.ToString()));	
							Impl.Logger.Info(string.Format("                +++ TagetingDistance={0}", Impl.TargetedDistance.ToString()));																					
						}
					}
					else
					{
						Fit = true;
					}
				}
				else
				{
					// With a corner known, a trial that continues the line from check2 to check1
					// is kept as a temporary acceptance. Either way the step halves while above
					// 0.01, so the targets close in on the corner.
					ECornerType check = Impl.GetCornerType(check2, check1, Impl.IterationPoints[Iteration-1].ModelPoint);
					if(check == ECornerType.None)
					{
						Impl.TemporaryAcceptedIteration = Impl.IterationPoints[Iteration-1];
						Impl.Logger.Info(string.Format("Temporary accept Corner +++ {0}", Impl.TemporaryAcceptedIteration.ModelPoint.ToString()));	
					}
					if(Impl.TargetedDistance > 0.01)
                    {
                        Impl.IterationPoints.Clear();
                        Impl.TargetedDistance = Impl.TargetedDistance / 2;
                    }
				}
			}
			// This check lies outside the deviation test. Once the step drops below 0.01 with a
			// temporary acceptance, the point is accepted; 0.4 reaches 0.00625 after six halvings.
			if((Impl.TargetedDistance < 0.01) && (Impl.TemporaryAcceptedIteration != null))
			{
                Fit = true;
            }
			// A fitting trial goes on to acceptance; any other result returns to
			// CheckingConditions for another trial.
			if(Fit)
			{
				p_Context.ChangeState(CStateAcceptingMeasurement.Instance);
			}
			else
			{
				p_Context.ChangeState(CStateCheckingConditions.Instance);
			}
		}
    }
    
	internal class CStateRecordingError : CStateProcessing
    {
        private static CStateRecordingError _Instance;
        public static CStateRecordingError Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateRecordingError();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateRecordingError()
        {
        }

        /// <summary>
        /// Waits for the image snap. On success it decodes the JPEG and stores an error measurement
        /// with the image and the current sensor direction. The inclination mode is Dual when level
        /// mode is enabled, otherwise Single.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;

            CyleNor.Core.AsyncSubsystem.Action action = Impl.GetAction(2);
            SyncObject sync = action.GetServerSyncObj();

            EInterruptReason IR = Impl.WaitOnActionDone(sync);
            if (IR == EInterruptReason.ActionsDone)
            {
                CResponse response = (CResponse)sync.Result;
                action.Done();

                CMeasurement measurement;

                if (!response.IsError)
                {
                    CSnapImage imageInfo = (CSnapImage)response.Result;

                    using (System.Drawing.Bitmap image= CConfiguration.Instance.Platform.JpgDecode(imageInfo.Data,
						                                                                    imageInfo.Data.Length))
                    {
                        CSensorDirection sensordir = new CSensorDirection(
                            Impl.Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle, 
                            Impl.Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle,
                            Impl.Sensor.SensorData.AxisData(EPositionAxis.Horizontal).NiAngle,
                            Impl.Sensor.SensorData.AxisData(EPositionAxis.Vertical).NiAngle,
                            (Impl.Sensor.SensorData.LevelMode == ELevelMode.Enabled ? (int)CSensorDirection.EInclinedMode.Dual : (int)CSensorDirection.EInclinedMode.Single));
                
                        measurement = new CMeasurementError(900u, 
                            (uint)Impl.LastError, 
                            image, 
                            sensordir);
                    }
                }
                else
                {
                    // If the snap itself failed, the error measurement carries only the codes.
                    measurement = new CMeasurementError(900u, 
                        (uint)Impl.LastError);
                }
            
                // The error is stored in both the measurement file and ScanBuilder, then the next
                // step grows by one sample as in CheckingConditions.
                Impl.MeasurementFile.AddMeasurement(measurement, false, true);
                Impl.ScanBuilder.AddMeasurement(measurement);
                Impl.PointsToSkip++;
                Impl.ResetWallFinding(false);

                p_Context.ChangeState(CStatePreparingMeasurement.Instance);
            }
        }
    }

    internal class CStatePreparingMeasurement : CStateProcessing
    {
        private static CStatePreparingMeasurement _Instance;
        public static CStatePreparingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStatePreparingMeasurement();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStatePreparingMeasurement()
        {
        }

        /// <summary>
        /// Decides whether the scan has closed its turn, measured as the plane angle from the
        /// sensor towards the start and towards the last accepted point. It checks only when
        /// PointCounter is above one.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
            bool Completed = false;
            if (Impl.PointCounter > 1)
            {
                CVector startVec = new CVector(Impl.SensorOnPlane, Impl.StartPoint.ModelPoint);
                CVector lastVec = new CVector(Impl.SensorOnPlane, Impl.LastValidPoint.ModelPoint);
                double angle = Impl.Plane.GetVectorAngle(startVec, lastVec);
                // The angle of one more step, plus 10%: with the start 4 away and a step of 0.5,
                // atan2 gives 0.1244, times 1.1 gives 0.1369, so the scan completes once the angle
                // reaches about 6.146.
                double angleStep = Math.Atan2(Impl.TargetedDistance, startVec.Length) * 1.1;
                // An angle smaller than the previous one also ends the scan, because the last
                // point has passed the start.
                Completed = (angle + angleStep >= 2 * Math.PI) || (angle < Impl.AngleCompleted);
                Impl.AngleCompleted = angle;
            }
            if (Completed)
            {
                p_Context.ChangeState(CStateStoppingRoomScan.Instance);
            }
            else
            {
                p_Context.ChangeState(CStateCalculatingTarget.Instance);
            }
        }
    }

    /// <summary>
    /// Action IDs 0, 1 and 2 are the indices the states pass to GetAction; each ExecuteAction
    /// returns the sensor's sync object for that operation.
    /// </summary>
    internal class CActionPositionSensor : CyleNor.Core.AsyncSubsystem.Action
    {
        public const uint ActionID = 0;

        public CActionPositionSensor(StateMachineContext context)
            : base(CActionPositionSensor.ActionID, context)
        {
        }

        protected override SyncObject ExecuteAction()
        {
            CScanEngineImplementation Context = (CScanEngineImplementation)_Context;

            // Turns the sensor to the angles SetTarget stored during CalculatingTarget.
            return Context.Sensor.PositionAbsolute(Context.Target.Hz, Context.Target.V);
        }
    }

    internal class CActionMeasurePolar : CyleNor.Core.AsyncSubsystem.Action
    {
        public const uint ActionID = 1;

        public CActionMeasurePolar(StateMachineContext context)
            : base(CActionMeasurePolar.ActionID, context)
        {
        }

        protected override SyncObject ExecuteAction()
        {
            CScanEngineImplementation Context = (CScanEngineImplementation)_Context;

            // Its result reaches CStateMeasuring as a CSensorPoint.
            return Context.Sensor.MeasurePolar();
        }

    }

    internal class CActionImageSnap : CyleNor.Core.AsyncSubsystem.Action
    {
        public const uint ActionID = 2;

        public CActionImageSnap(StateMachineContext context)
            : base(CActionImageSnap.ActionID, context)
        {
        }

        protected override SyncObject ExecuteAction()
        {
            CScanEngineImplementation Context = (CScanEngineImplementation)_Context;

            // Its image data is decoded as JPEG by CStateRecordingError.
            return Context.Sensor.ImageSnap(EImageResolution.Normal); 
        }
    }

    /// <summary>
    /// Initial lifecycle state; Startup moves to Ready, and scan commands throw here.
    /// </summary>
    internal class CStateCreated : CStateConfiguring
    {
        private static CStateCreated _Instance;
        public static CStateCreated Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCreated();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateCreated()
        {
        }

        public override void Startup(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    internal class CStateCalculatingTarget : CStateTargeting
    {
        private static CStateCalculatingTarget _Instance;
        public static CStateCalculatingTarget Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCalculatingTarget();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        private CStateCalculatingTarget()
        {
        }

        /// <summary>
        /// Computes the next target one step along the supposed wall from the origin check1, then
        /// starts positioning with action 0.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CScanEngineImplementation Impl = (CScanEngineImplementation)p_Context;
			int Iteration = Impl.IterationPoints.Count;
			CModelPoint check1 = null;
			CModelPoint check2 = null;
			if(Impl.TemporaryAcceptedIteration == null)
			{   
				check1 = Impl.LastValidPoint.ModelPoint;
				if(Impl.SecondLastValidPoint != null)
				{
					check2 = Impl.SecondLastValidPoint.ModelPoint;
				}
			}
			else
			{
				check1 = Impl.TemporaryAcceptedIteration.ModelPoint;
                check2 = Impl.LastValidPoint.ModelPoint;
			}
			
            CVector vDir = null;
            // Without trials, the wall normal is the in-plane part of the vector from check1 to
            // the sensor when only one point is known. With two points it is the perpendicular to
            // the last segment.
            if(Iteration == 0)
            {
                if(check2 == null)
                {
                    CVector lastPositionVec = new CVector(check1, Impl.MeasurementFile.CurrentSensorLocation.Location);
                    vDir = CVector.CrossProduct(Impl.Plane.Normal, CVector.CrossProduct(lastPositionVec, Impl.Plane.Normal));
                }
                else
                {
                    CVector check = new CVector(check2, check1);
                    vDir = CVector.CrossProduct(Impl.Plane.Normal, check);
                }
            }
            else
            {
                // With trials, the normal is the perpendicular to the line from check1 to the
                // newest trial, so the wall follows what was just measured.
                vDir = new CVector(check1, Impl.IterationPoints[Iteration-1].ModelPoint);
                vDir = CVector.CrossProduct(Impl.Plane.Normal, vDir);
            }		
			Impl.SupposedWall = new CPlane(check1, vDir);
			// Perpendicular to both normals, this vector runs along the wall within the plane; the
			// operand order fixes which way the scan advances.
			CVector toTarget = CVector.CrossProduct(Impl.SupposedWall.Normal, Impl.Plane.Normal);
			// Normalises and scales to the step: a vector of length 2 with a step of 0.5 is
			// multiplied by 0.25.
			toTarget *= (1.0 / toTarget.Length) * Impl.TargetedDistance;
			CModelPoint targetPoint = new CModelPoint(check1, toTarget);
			Impl.SetTarget(targetPoint);
			
            p_Context.ChangeState(CStateMovingSensor.Instance, p_Context.GetAction(0));
        }
    }
	
	
	#region public interface

    /// <summary>
    /// Interface class to access the ScanEngine. Via this class the ScanEngine is instantiated and life cycle is handled. 
    /// All methods of the ScanEngine are invoked via this interface in an asynchronous Way. The returned SyncObject is used by the consumer
    /// to get notified when the method is done by means of waiting for an end signal via the WaitHandle property.
    /// An end signal is caused by either a interrupt event or a timeout or signalling of the interprocess syncopject 
    /// (mutex or event) provided by the framework.
    /// </summary>
    public class CScanEngineInterface : Subsystem
    {
        // Event for notifying the client when the room scan has finished
        public event ScanCompletingHandler ScanCompleting;

        /// <summary>
        /// Kept until InitInstance passes it to the implementation.
        /// </summary>
        private CyleNor.Sensor.SystemInterface.CSensorInterface _Sensor;

        /// <summary>
        /// Constructor for the ScanEngineInterface for initializing a ScanEngine withoout instance information.
        /// </summary>
        /// <param name="subsystemID">Identifying the subsystem instance (unique within a system) for debugging, trace usage</param>
        /// <param name="p_Sensor">Reference to the Sensor</param>
        public CScanEngineInterface(string subsystemID, CyleNor.Sensor.SystemInterface.CSensorInterface p_Sensor)
            : this(subsystemID, string.Empty, p_Sensor)
        {
        }

        /// <summary>
        /// Constructor for the ScanEngineInterface for initializing a ScanEngine.
        /// </summary>
        /// <param name="subsystemID">Identifying the subsystem instance (unique within a system) for debugging, trace usage</param>
        /// <param name="instanceInfo">Additional information used only for debugging, trace purposes</param>
        /// <param name="p_Sensor">Reference to the Sensor</param>
        private CScanEngineInterface(string subsystemID, string instanceInfo, CyleNor.Sensor.SystemInterface.CSensorInterface p_Sensor)
            : base(subsystemID, instanceInfo)
        {
            _Sensor = p_Sensor;
        }

        /// <summary>
        /// Method used by the consumer to exit a Subsystem. 
        /// The consumer is reponsible to ensure that this method waits until the last 
        /// submitted action to this interface is done.
        /// </summary>
       public override void ExitInstance()
        {
            base.ExitInstance();

            // The error table is unregistered only after base.ExitInstance has run.
            CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
        }

        /// <summary>
        /// Method used by the ScanEngine consumer to initialize an instance of the ScanEngine.
        /// </summary>
        public override void InitInstance()
        {
            // The error table is registered before the implementation is created and started.
            CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);

            _Implementation = new CScanEngineImplementation(this, _Sensor);

            base.InitInstance();
        }

        /// <summary>
        /// Methode that handles the Skipping of target points. The next point is calculated and not the current point.
        /// The current point is marked as skipped.
        /// </summary>
        /// <returns>Synchronisation object</returns>
        public SyncObject SkipPoint()
		{
            // Uses QueueHigh, as StopScan does, while StartRoomScan uses the default queue.
            return base.Execute(new CCommandSkipPoint(_Implementation), EAsyncCallQueue.QueueHigh);
		}
		
        /// <summary>
        /// Method to start the scan
        /// </summary>
        /// <param name="p_MeasurementFile">MeasurementFile where to save the measuerments to</param>
        /// <param name="p_ScanBuilder">ScanBuilder where handle Data for Visualisation</param>
        /// <param name="p_Plane">Plane described as a Normal with the distance from global orgin</param>
        /// <param name="p_StartPoint">Point where to start, has to be on the given Plane</param>
        /// <param name="p_SampleDistance">User defined Sampledistance</param>
        public SyncObject StartRoomScan(CMeasurementFile p_MeasurementFile, CScanBuilder p_ScanBuilder, CPlane p_Plane, CPoint p_StartPoint, double p_SampleDistance)
        {
            // The inputs are written into the implementation before the command is queued, so
            // StartingRoomScan finds them in place. This requires InitInstance to have run, and
            // the fields change even if the current state then rejects the command.
            CScanEngineImplementation Impl = (CScanEngineImplementation)_Implementation;
			
            Impl.MeasurementFile = p_MeasurementFile;
            Impl.ScanBuilder = p_ScanBuilder;
            Impl.Plane = p_Plane;
            Impl.StartPoint = p_StartPoint;
            Impl.SampleDistance = p_SampleDistance;
            // The sensor projection is computed once per scan from the sensor location current at
            // this call.
            Impl.SensorOnPlane = p_Plane.GetPointProjection(p_MeasurementFile.CurrentSensorLocation.Location);

            return base.Execute(new CCommandStartRoomScan(_Implementation));
        }

        /// <summary>
		/// Method to stop the Scan
        /// </summary>
		public SyncObject StopScan()
		{
            return base.Execute(new CCommandStopScan(_Implementation), EAsyncCallQueue.QueueHigh);
		}
        
        /// <summary>
        /// Called by CStateStoppingRoomScan; the event is raised only when a handler is attached.
        /// </summary>
        internal  void NotifyScanFinished()
        {
            if (ScanCompleting != null)
            {
                ScanCompleting(this);
            }
        }    
	}

	#endregion
}
