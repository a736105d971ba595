/*
 * Guides the user through choosing a projector grid: a menu offers a new grid, the last saved grid
 * or locking onto an existing one. For a new grid, the vertical and then the horizontal spacing
 * are entered in validated data popups. UserAskForGrid drives the flow. It creates the shared
 * _Grid, which UserAskForGridSource, EnterSpacing and UserAskForShift fill in; CheckGridParams
 * then asks for a shift on rectangular new grids and shows a preview image to confirm. Popups are
 * sent through the dispatcher and awaited synchronously, so each step blocks until the user
 * answers. A confirmed new grid is saved to the user settings, where the next run finds it as the
 * last grid.
 */
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Application.Common;
using log4net;

namespace CyleNor.Application.Projector
{
    class CGridController
    {
        /// <summary>
        /// Holds the source chosen in the latest UserAskForGrid call. LockOntoExisting and a
        /// cancelled dialog both make UserAskForGrid return null, so this value is how a caller can
        /// tell them apart.
        /// </summary>
        public EProjectorGridSource GridSource
        {
            get { return _GridSource; }
        }

        private EProjectorGridSource _GridSource;
        internal enum EAnalizeGridStep
        {
            Start,
            Point1,
            Point2,
            Point3
        }

        private ILog _Logger;
        private CGrid _Grid;

        public CGridController(ILog p_Logger)
        {
            _Logger = p_Logger;
        }

        /// <summary>
        /// Returns the grid to project, or null when the user cancels, the parameters are rejected
        /// or LockOntoExisting is chosen. _Grid is recreated first because UserAskForGridSource
        /// writes the last-grid values into it. Settings are saved only for NewGrid and only after
        /// confirmation, so reusing the last grid does not rewrite it.
        /// </summary>
        public CGrid UserAskForGrid(double p_MaxGridSpacing)
        {
            _Grid = new CGrid();

            _GridSource = UserAskForGridSource(p_MaxGridSpacing);
            if (_GridSource == EProjectorGridSource.Undefined)
            {
                return null;
            }
            if (_GridSource == EProjectorGridSource.NewGrid || _GridSource == EProjectorGridSource.LastGrid)
            {
                bool isValid = CheckGridParams();
                if (!isValid)
                {
                    return null;
                }
            }
            if (_GridSource == EProjectorGridSource.NewGrid)
            {
                CConfiguration.Instance.UserSettings.ProjectorGridDy = _Grid.Dy;
                CConfiguration.Instance.UserSettings.ProjectorGridYShift = _Grid.Shifty;
                CConfiguration.Instance.UserSettings.ProjectorGridDx = _Grid.Dx;
                CConfiguration.Instance.UserSettings.ProjectorGridXShift = _Grid.Shiftx;
                CConfiguration.Instance.UserSettings.Save();
            }
            if (_GridSource == EProjectorGridSource.LockOntoExisting)
            {
                return null;
            }
            return _Grid;
        }

        /// <summary>
        /// Returns true only when the user confirms the preview. New grids with both spacings
        /// positive get a shift question first; a last grid keeps its stored shift. The preview is
        /// shown when neither spacing is negative and at least one is positive. For example, Dx 0
        /// with Dy 2 passes, while Dx 0 with Dy 0 falls to the minimum-spacing advice and returns
        /// false.
        /// </summary>
        private bool CheckGridParams()
        {
            bool result;
            if (_Grid.Dy > 0 && _Grid.Dx > 0 && _GridSource == EProjectorGridSource.NewGrid)
            {
                // if rectangular grid defined : ask for grid-shift
                bool cancel = UserAskForShift();
                if (cancel)
                {
                    return false;
                }
            }

            if ((_Grid.Dx >= 0 && _Grid.Dy > 0) || (_Grid.Dx > 0 && _Grid.Dy >= 0))
            {
                Image image = GridImageCreator.Create(_Grid,
                        CLocalization.Instance.Units.GetFormattedValue(_Grid.Dx, EResultValueType.eDistance),
                        CLocalization.Instance.Units.GetFormattedValue(_Grid.Dy, EResultValueType.eDistance),
                        CLocalization.Instance.Units.GetFormattedValue(_Grid.Shiftx, EResultValueType.eDistance),
                        CLocalization.Instance.Units.GetFormattedValue(_Grid.Shifty, EResultValueType.eDistance),
                        CLocalization.Instance.Units.GetFormattedValue(0.0, EResultValueType.eDistance));

                CPopupConfirm msg = new CPopupConfirm(this, string.Empty, CPopupId.Confirm_Enter_Value, null, image);
                
                // Sends the confirm popup and blocks until it closes; only an explicit OK counts
                // as acceptance.
                SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(msg);
                syncObj.Synchronize();
                CMessageResultConfirm result2 = (CMessageResultConfirm)syncObj.Result;

                result = result2.Result == EResultConfirm.eOk;
            }
            else
            {
                // The advice popup receives the configured minimum spacing, formatted in the
                // current units, as its first placeholder word.
                double distMin = CConfiguration.Instance.SystemSettings.ProjectorMinGridSpacing;
                string distMin_formatted = CLocalization.Instance.Units.GetFormattedValue(distMin, EResultValueType.eDistance);
                string[] _genericWords = new string[] { distMin_formatted, string.Empty };
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_MinimumGridDistance, _genericWords);

                result = false;
            }
            return result;
        }

        /// <summary>
        /// Maps the menu choice, compared by its text key, to a grid source. A new grid, or a last
        /// grid when none is stored, goes through EnterGrid, whose answer decides between NewGrid
        /// and Undefined. Cancel and any unmatched entry give Undefined.
        /// </summary>
        private EProjectorGridSource UserAskForGridSource(double p_MaxGridSpacing)
        {
            CGridSourcePopup popup = new CGridSourcePopup(this, string.Empty);
            SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(popup);
            so.Synchronize();
            CMessageResultList result = (CMessageResultList)so.Result;
            switch (result.Result.Text)
            {
                case CGridSourcePopup.NewGrid:
                    return EnterGrid(p_MaxGridSpacing);

                case CGridSourcePopup.LastGrid:
                    // A negative stored Dy marks that no grid has been saved yet, so the user is
                    // told and then enters a new grid instead.
                    if (CConfiguration.Instance.UserSettings.ProjectorGridDy < 0)
                    {
                        CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoLastGridAvailable);
                        return EnterGrid(p_MaxGridSpacing);
                    }
                    // Copies the stored spacings and shifts into _Grid, which UserAskForGrid has
                    // already created.
                    _Grid.Dy = CConfiguration.Instance.UserSettings.ProjectorGridDy;
                    _Grid.Shifty = CConfiguration.Instance.UserSettings.ProjectorGridYShift;
                    _Grid.Dx = CConfiguration.Instance.UserSettings.ProjectorGridDx;
                    _Grid.Shiftx = CConfiguration.Instance.UserSettings.ProjectorGridXShift;
                    return EProjectorGridSource.LastGrid;

                case CGridSourcePopup.LockOntoExisting:
                    return EProjectorGridSource.LockOntoExisting;
            }
            return EProjectorGridSource.Undefined;
        }

        /// <summary>
        /// Asks for Dy first, and for Dx only if Dy was accepted. NewGrid comes back only when both
        /// are accepted; any cancel gives Undefined. EnterSpacing returns false on success, so the
        /// negated checks read as "not cancelled".
        /// </summary>
        private EProjectorGridSource EnterGrid(double p_MaxGridSpacing)
        {
            bool result = EnterSpacing(ESpacingType.Dy, p_MaxGridSpacing);
            if (!result)
            {
                result = EnterSpacing(ESpacingType.Dx, p_MaxGridSpacing);
            }
            if (!result)
            {
                return EProjectorGridSource.NewGrid;
            }
            return EProjectorGridSource.Undefined;
        }

        /// <summary>
        /// Shows a data popup prefilled with the last saved spacing for the given axis in localized
        /// units, validated against the configured minimum and the given maximum. On valid input
        /// the value is converted back from localized units into _Grid.Dy or _Grid.Dx and false is
        /// returned. True means no valid input arrived, which callers treat as cancel.
        /// </summary>
        private bool EnterSpacing(ESpacingType p_Type, double p_MaxSpacing)
        {
            double spacing;
            uint popupid;
            if (p_Type == ESpacingType.Dy)
            {
                spacing = CLocalization.Instance.GetLocalizedGridSpacingValue(CConfiguration.Instance.UserSettings.ProjectorGridDy);
                popupid = CPopupId.Data_Grid_Dy;
            }
            else
            {
                spacing = CLocalization.Instance.GetLocalizedGridSpacingValue(CConfiguration.Instance.UserSettings.ProjectorGridDx);
                popupid = CPopupId.Data_Grid_Dx;
            }
            double distMin = CConfiguration.Instance.SystemSettings.ProjectorMinGridSpacing;
            CGridParamValidator validator = new CGridParamValidator(distMin, p_MaxSpacing);
            CPopupData msg = new CPopupData(this, popupid,
                new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) },
                spacing, EResultValueType.eDistance, validator);

            SyncObject<CMessageResult> so = CDispatcher.Instance.SendMessageAsync(msg);
            so.Synchronize();
            CMessageResultData result = (CMessageResultData)so.Result;

            if (result.IsValid)
            {
                spacing = validator.GetDelocalizedDistance(result.UserInput);
                if (p_Type == ESpacingType.Dy)
                {
                    _Grid.Dy = spacing;
                }
                else
                {
                    _Grid.Dx = spacing;
                }
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Lets the user pick a grid shift and returns true if the list gave no known choice. When
        /// Dy and Dx differ there are three choices: no shift, Dy/2 on the y shift, or Dx/2 on the
        /// x shift. For example, Dy 2 and Dx 3 give Shifty 1.0 or Shiftx 1.5. Equal spacings offer
        /// only no shift or the y half-shift.
        /// </summary>
        private bool UserAskForShift()
        {
            bool retval = false;
            if (_Grid.Dy != _Grid.Dx)
            {
                CMessageResultGList result = CPopupHelper.ShowGList(this, CPopupId.GList_ChooseGridShiftNormalVertical);
                switch (result.Result)
                {
                    case 0:
                        _Grid.Shifty = 0.0;
                        _Grid.Shiftx = 0.0;
                        break;
                    case 1:
                        _Grid.Shifty = _Grid.Dy / 2.0;
                        _Grid.Shiftx = 0.0;
                        break;
                    case 2:
                        _Grid.Shifty = 0.0;
                        _Grid.Shiftx = _Grid.Dx / 2.0;
                        break;
                    default:
                        retval = true;
                        break;
                }
            }
            else
            {
                CMessageResultGList result = CPopupHelper.ShowGList(this, CPopupId.GList_ChooseGridShiftNormal);
                switch (result.Result)
                {
                    case 0:
                        _Grid.Shifty = 0.0;
                        _Grid.Shiftx = 0.0;
                        break;
                    case 1:
                        _Grid.Shifty = _Grid.Dy / 2.0;
                        _Grid.Shiftx = 0.0;
                        break;
                    default:
                        retval = true;
                        break;
                }
            }
            return retval;
        }
    }

    /// <summary>
    /// The command text keys double as the values UserAskForGridSource switches on, so changing a
    /// key changes which case matches. Cancel has no case there and yields Undefined.
    /// </summary>
    public class CGridSourcePopup : CPopupMenu
    {
        //StartApplication GridSource Popup
        public const string NewGrid = "popups.4350.list_new";
        public const string LastGrid = "popups.4350.list_last";
        public const string LockOntoExisting = "popups.4350.list_measure";
        public const string Cancel = "popups.4350.list_cancel";
        public const string _PopupBase = "popups.4350.";
        public CGridSourcePopup(object p_Sender, string p_MessageText)
            : base(p_Sender, p_MessageText)
        {
            this.Menu = new CMenu("popups.4350.list_grid_source", true);
            this.Menu.MenuItems.Add(new CMenuCommand(NewGrid, null, true));
            this.Menu.MenuItems.Add(new CMenuCommand(LastGrid, null, true));
            this.Menu.MenuItems.Add(new CMenuCommand(LockOntoExisting, null, true));
            this.Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }

    /// <summary>
    /// Offers to measure a point or enter the spacing, plus cancel, using the same
    /// key-as-identifier pattern as CGridSourcePopup.
    /// </summary>
    public class CGrid3rdPointOptions : CPopupMenu
    {
        //StartApplication Ask4thPoint Popup
        public const string MeasurePoint = "popups.4351.list_define_spacing_measure";
        public const string EnterDx = "popups.4351.list_define_spacing_input";
        public const string Cancel = "popups.4351.list_cancel";
        public const string _PopupBase = "popups.4351.";

        public CGrid3rdPointOptions(object p_Sender, string p_MessageText)
            : base(p_Sender, p_MessageText)
        {
            this.Menu = new CMenu("popups.4351.list_define_spacing", true);
            this.Menu.MenuItems.Add(new CMenuCommand(MeasurePoint, null, true));
            this.Menu.MenuItems.Add(new CMenuCommand(EnterDx, null, true));
            this.Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
