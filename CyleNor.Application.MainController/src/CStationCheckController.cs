using CyleNor.Gsi.CommandInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Application.Common;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// Station-Check - manages logic of station check.
    /// </summary>
    internal partial class CStationCheckController : CStationingControllerBase, ISpecialController
    {
        private CItemSecurePointFolder _ProjectSecurePointFolder;

        /// <summary>
        /// Gets the name of the special controller.
        /// </summary>
        public string Name
        {
            get { return "STATIONCHECK"; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="CStationCheckController"/>
        /// </summary>
        public CStationCheckController(IWorkItemQueue p_WorkItemQueue, CCommonSliderValues p_CommonSliderValues, log4net.ILog p_Logger)
            : base(p_WorkItemQueue, p_CommonSliderValues, p_Logger)
        {
        }

        /// <summary>
        /// Starts station-check
        /// </summary>
        public override void Start()
        {
            if (_State != EStationingState.Ready)
            {
                return;
            }

            _State = EStationingState.TargetingSecurePoints;

            DisposeSecurePointFolder();

            int securePointCount = LoadSecurePointFolder();
            if (securePointCount < RequiredSpCount)
            {
                // there are not enough secure points; cannot continue
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoSecurePoints);
            }
            else
            {
                CConfiguration.Instance.Statistics.CounterStationChecksAdd();

                UserShowSecurePoint();
            }

            Abort();
        }

        /// <summary>
        /// Completes the stationing.
        /// </summary>
        /// <param name="p_ValidationResult">The validation result.</param>
        protected override void CompleteStationing(EStationingResult p_ValidationResult)
        {
            _State = EStationingState.Ready;
        }

        /// <summary>
        /// Loads the secure point folder
        /// </summary>
        /// <remarks>
        /// This method loads the folder for the current project and all secure points from administration.
        /// Both folders are added to an artificial intermediate folder, which folder is used for the folder navigation.
        /// The current project folder is going on top of the page level.
        /// </remarks>
        /// <returns>the number of secure points in the folder</returns>
        internal override int LoadSecurePointFolder()
        {
            int result = base.LoadSecurePointFolder();

            // intermediate folder never changes
            if (_ProjectSecurePointFolder == null)
            {
                _ProjectSecurePointFolder = new CItemSecurePointFolder("projectSecurePoints", null);
            }
            else
            {
                _ProjectSecurePointFolder.Items.Clear();
            }

            // load secure points for project
            _ProjectSecurePointFolder.Items.AddRange(_SecurePointFolder.Items);

            if (_AllSecurePointFolder.Items.Count > 0)
            {
                // load admin. secure points
                _AllSecurePointFolder.Parent = _ProjectSecurePointFolder;
                _ProjectSecurePointFolder.Items.Insert(0, _AllSecurePointFolder);
            }

            return result;
        }

        /// <summary>
        /// Processes a distance measurement; the station check only shows secure points and takes no measurement.
        /// </summary>
        /// <returns>always false (not processed)</returns>
        public override bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            return false;
        }

        /// <summary>
        /// Processes the hidden point builder; the station check only shows secure points and takes no measurement.
        /// </summary>
        /// <returns>always false (not processed)</returns>
        public override bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_Builder, CSensorInterface p_Sensor)
        {
            return false;
        }

        /// <summary>
        /// Processes a delayed command.
        /// </summary>
        /// <returns>always false (no delayed commands)</returns>
        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false;
        }

        #region Methods to ask user using popup
        /// <summary>
        /// Serves to pick one secure point which will be showed
        /// It opens also the first page of the secure point selector and offers the main folder
        /// of all secure points.
        /// </summary>
        private void UserShowSecurePoint()
        {
            CPopupSecurePointSelector popup = new CPopupSecurePointSelector(this, "popups.secure_point", _ProjectSecurePointFolder, ShowSecurePoint);
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popup);

            syncResult.Synchronize();
        }

        /// <summary>
        /// Asks the user for one secure point of the project or of the administration.
        /// </summary>
        /// <returns>the selected secure point or null if cancelled</returns>
        protected override CSecurePoint UserAskForSecurePoint()
        {
            CPopupSecurePointSelector popup = new CPopupSecurePointSelector(this, "popups.secure_point", _ProjectSecurePointFolder, (CObservedTerminator)null);
            CMessageResultSecurePoint result = (CMessageResultSecurePoint)CDispatcher.Instance.SendMessageAsync(popup).Synchronize();

            return result.IsValid ? _ProjectRoot.LoadSecurePoint(result.SecurePointId) : null;
        }
        #endregion
    }
}
