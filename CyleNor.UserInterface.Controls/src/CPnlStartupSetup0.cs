/*
 * Shows the startup settings screen, where each combo box writes its selected index straight into
 * the user settings. Because of that, the order of items that SetLocalizedTexts adds must match
 * the integer values of those settings. OnLoad scales the designer's vertical positions, applies
 * colors, fills the clock labels and hides the ruler, and OnResize moves the two columns in
 * proportion to the width. A two-second timer refreshes time and date only while the panel is
 * visible, and DateTimeSet restarts it after the clock is changed. Clicks on time, date and the
 * next button are passed to the startup controller, which does the actual work.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using CyleNor.UserInterface.Common;
using CyleNor.Application.MainController;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Platform;
using CyleNor.Core.Imaging;
using CyleNor.Core.GeoMath;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Startupscreen 1 for Viewer(part1)
    /// </summary>
    public class CPnlStartupSetup0 : UserControl, IStartupSetupPanel
    {
        /// <summary>
        /// Set by the constructor and replaceable through the property. OnSetTimeClick and
        /// OnSetDateClick read this field, while OnBtnNextScreen reads the property, so both always
        /// see the same instance.
        /// </summary>
        private CStartupController _StartupController;
        public CStartupController StartupController
        {
            get { return _StartupController; }
            set { _StartupController = value; }
        }


        #region Windows Form Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label _LblChooseTimeFormat;
        private Label _LblChangeTime;
        private Label _LblChooseLanguage;
        private Label _LblChangeDate;
        private CRoundedButton _BtnNextScreen;
        private Label _LblChooseSeparator;
        private Label _LblChooseUnitDist;
        private Label _LblChooseUnitAngle;
        private Label _LblChooseUnitSlope;
        private Label _Time;
        private Label _Date;
        /// <summary>
        /// Ticks every 2000 ms, which is set in InitializeComponent. OnVisibleChanged enables it
        /// only while the panel is visible.
        /// </summary>
        private System.Windows.Forms.Timer _ClockTimer;
        private FontChangingCombobox _Languages;
        private FontChangingCombobox _TimeFormat;
        private FontChangingCombobox _DecimalSeparator;
        private FontChangingCombobox _DistUnit;
        private FontChangingCombobox _AngleUnit;
        private FontChangingCombobox _SlopeUnit;
        /// <summary>
        /// A tiny combo box at the bottom right that never gets items. OnDropDownClosed moves focus
        /// onto it, so no settings combo box keeps focus after its list closes.
        /// </summary>
        private FontChangingCombobox _Dummy;


        #endregion

        #region Constructor, Destructor, Initialization

        /// <summary>
        /// Konstruktor for the StartPanel
        /// </summary>
        /// <param name="p_Callback">Callback in the Appwindow for the Events</param>
        public CPnlStartupSetup0(EventHandler p_Callback, CStartupController p_StrtupCtrl)
        {
            // Must run first, because every control field used below is created there, and
            // touching one before that would throw a NullReferenceException.
            InitializeComponent();

            // Replaces the designer text "NEXT" so that the button shows only the loaded icon.
            _BtnNextScreen.Text = string.Empty;
            _BtnNextScreen.IconImage = CImageLoader.Load("./images/app/setup/next.png");

            _StartupController = p_StrtupCtrl;

            // Overrides the Transparent back color set in InitializeComponent with the configured
            // setup color.
            BackColor = CConfiguration.Instance.GetColor(CColorID.DayBackground);
        }


        /// <summary>
        /// Activate the panel
        /// </summary>
        public void Activate()
        {
            // Setting Visible raises VisibleChanged, so this also starts the clock timer through
            // OnVisibleChanged.
            Visible = true;
            Enabled = true;
        }

        /// <summary>
        /// Deactivate the panel
        /// </summary>
        public void Deactivate()
        {
            // Hiding the panel stops the clock timer through OnVisibleChanged.
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// The panel has no reaction to the sensor level.
        /// </summary>
        public void SensorLevelChanged(bool p_SensorLeveled)
        {
        }

        /// <summary>
        /// Called after the controller has changed the clock. It shows the new values at once, and
        /// if the panel is visible, Stop then Start restarts the interval so the next tick comes a
        /// full 2 s later.
        /// </summary>
        public void DateTimeSet()
        {
            UpdateDateTime();
            if (Visible)
            {
                _ClockTimer.Stop();
                _ClockTimer.Start();
            }
        }

        #endregion

        #region UI - Event-Handling


        private void OnChooseTimeFormatClick(object p_Sender, EventArgs p_EventArgs)
        {
            // not implemented
        }

        /// <summary>
        /// Wired to both the caption label and the _Time label, so a tap on either opens time
        /// setting in the controller.
        /// </summary>
        private void OnSetTimeClick(object p_Sender, EventArgs p_EventArgs)
        {
            _StartupController.SetTime();
        }

        /// <summary>
        /// Wired to both the caption label and the _Date label, in the same way as OnSetTimeClick.
        /// </summary>
        private void OnSetDateClick(object p_Sender, EventArgs p_EventArgs)
        {
            _StartupController.SetDate();
        }

        private void OnBtnNextScreen(object p_Sender, EventArgs p_EventArgs)
        {
            // The controller decides what follows. This panel does no clean-up of its own before
            // that.
            StartupController.ClosePanel();
        }

        #endregion

        #region Operations

        /// <summary>
        /// Public entry for a language change. It rebuilds every list and label, and the
        /// SelectedIndex assignments inside it raise the change handlers again with the stored
        /// values.
        /// </summary>
        public void HandleLanguageChanged()
        {
            SetLocalizedTexts();
        }

        private void OnLanguageChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // Writes only when the selection differs from the stored language. Without this check,
            // the SelectedIndex reset inside SetLocalizedTexts would report the same language as
            // changed again on every rebuild.
            if (CLocalization.Instance.Languages.IndexOf(CConfiguration.Instance.UserSettings.Language) != cbo.SelectedIndex)
                CConfiguration.Instance.UserSettings.ChangedLanguage(null, cbo.SelectedIndex, 0);
        }

        private void OnTimeFormatChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // The index is stored as is: 0 is 24h and 1 is 12h, following the item order in
            // SetLocalizedTexts. The clock is then redrawn so the new format shows without waiting
            // up to 2 s for the next tick.
            CConfiguration.Instance.UserSettings.ChangedTimeFormat(null, cbo.SelectedIndex, 0);
            UpdateDateTime();
        }

        private void OnDecSeparatorChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // Index 0 is point and 1 is comma, following the item order in SetLocalizedTexts.
            CConfiguration.Instance.UserSettings.ChangedDecimalSeparator(null, cbo.SelectedIndex, 0);
        }

        private void OnDistUnitChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // Index 0 to 6 maps to m, cm, mm, ft, in_1_32, ft_1_16 and yd, so a new unit must be
            // added to the list in the same position as its setting value.
            CConfiguration.Instance.UserSettings.ChangedUnitDistance(null, cbo.SelectedIndex, 0);
        }

        private void OnAngleUnitChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // Index 0 is grad, 1 is grad_min_s and 2 is gon, following the item order in
            // SetLocalizedTexts.
            CConfiguration.Instance.UserSettings.ChangedUnitAngle(null, cbo.SelectedIndex, 0);
        }

        private void OnSlopeUnitChanged(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            // Index 0 to 5 maps to percent, 1toN, in_ft, grad, grad_min_s and gon, following the
            // item order in SetLocalizedTexts.
            CConfiguration.Instance.UserSettings.ChangedUnitSlope(null, cbo.SelectedIndex, 0);
        }

        private void UpdateDateTime()
        {
            // The platform time is read once, so time and date come from the same instant even
            // across midnight.
            DateTime time = CConfiguration.Instance.Platform.GetDateTime();
            _Time.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _Time.Text = CLocalization.Instance.GetLocalizedTime(time,false);

            _Date.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _Date.Text = CLocalization.Instance.GetLocalizedDate(time);
        }

        /// <summary>
        /// Runs every 2000 ms while the panel is visible, so the shown time can lag the real time
        /// by up to 2 s.
        /// </summary>
        private void OnClockTimer(object p_Sender, System.EventArgs p_EventArgs)
        {
            UpdateDateTime();
        }

        #endregion

        #region UI - Init

        /// <summary>
        /// The Load event comes once, on first display. That matters because RelocateControl scales
        /// whatever position it finds, so a second pass would scale twice.
        /// </summary>
        private void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            RelocateControl(_Languages);
            RelocateControl(_TimeFormat);
            RelocateControl(_DecimalSeparator);
            RelocateControl(_DistUnit);
            RelocateControl(_AngleUnit);
            RelocateControl(_SlopeUnit);
            RelocateControl(_Time);
            RelocateControl(_Date);

            _Languages.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _TimeFormat.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _DecimalSeparator.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _DistUnit.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _AngleUnit.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _SlopeUnit.BackColor = 
                CConfiguration.Instance.GetColor(CColorID.FontInfo);
            
            // On the Windows platform the time and date value labels are disabled. A disabled
            // label gets no mouse input, so clicking them does not reach SetTime or SetDate.
            if (CConfiguration.Instance.Platform.Name == "Windows")
            {
                _Time.Enabled = false;
                _Date.Enabled = false;
            }
            // Gives the labels their first text before the timer's first tick. The font is set
            // later by UpdateDateTime.
            _Time.Text = CLocalization.Instance.GetLocalizedTime(CConfiguration.Instance.Platform.GetDateTime(), false);
            _Time.BackColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _Date.Text = CLocalization.Instance.GetLocalizedDate(CConfiguration.Instance.Platform.GetDateTime());
            _Date.BackColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);

            RelocateControl(_LblChooseTimeFormat);
            RelocateControl(_LblChangeDate);
            RelocateControl(_LblChangeTime);
            RelocateControl(_LblChooseLanguage);
            RelocateControl(_LblChooseUnitDist);
            RelocateControl(_LblChooseSeparator);
            RelocateControl(_LblChooseUnitAngle);
            RelocateControl(_LblChooseUnitSlope);

            // Runs after relocation and coloring. Its SelectedIndex assignments raise the Changed
            // handlers, which write the current values back.
            SetLocalizedTexts();

            _LblChooseTimeFormat.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChangeDate.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChangeTime.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChooseLanguage.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChooseUnitDist.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChooseSeparator.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChooseUnitAngle.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            _LblChooseUnitSlope.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);

            // Hide Ruler
            {
                // The message is sent through the dispatcher, and the returned handle is
                // synchronized before OnLoad goes on, so loading waits for the result.
                CMessageHideRuler setParams = new CMessageHideRuler(true);
                SyncObject<CMessageResult> hideHandle = CDispatcher.Instance.SendMessageAsync(setParams);
                hideHandle.Synchronize();
            }
        }

        /// <summary>
        /// Only Y is scaled through the platform. X is left at the designer value because OnResize
        /// sets the horizontal positions for the moved controls.
        /// </summary>
        private void RelocateControl(Control control)
        {
            Point pt = control.Location;
            control.Location = new Point(pt.X, CConfiguration.Instance.Platform.GetScaledDimension(pt.Y));
        }

        /// <summary>
        /// Each list is cleared, refilled with localized texts and then set to the stored setting
        /// cast to int. A stored value at or beyond the item count would make that SelectedIndex
        /// assignment throw. Select(0, 0) removes the text highlight that selecting an item leaves
        /// in the edit part.
        /// </summary>
        private void SetLocalizedTexts()
        {
            _Languages.SuspendLayout();
            _Languages.Items.Clear();
            foreach (string lang in CLocalization.Instance.Languages)
            {
                // The key is built from the lowercased language code, for example "EN" becomes
                // "language.en".
                _Languages.Items.Add(CLocalization.Instance.GetLocalizedText("language." + lang.ToLower()));
            }
            // If the stored language is not in the list, IndexOf gives -1, which leaves the box
            // with no selection.
            _Languages.SelectedIndex = CLocalization.Instance.Languages.IndexOf(CConfiguration.Instance.UserSettings.Language);
            _Languages.Select(0, 0);
            _Languages.ResumeLayout();
            _Languages.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;

            _TimeFormat.SuspendLayout();
            _TimeFormat.Items.Clear();
            _TimeFormat.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.datetime.timeformat.24h"));
            _TimeFormat.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.datetime.timeformat.12h"));
            _TimeFormat.ResumeLayout();
            _TimeFormat.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            // Setting this raises OnTimeFormatChanged, which stores the same value and redraws the
            // clock.
            _TimeFormat.SelectedIndex = (int)CConfiguration.Instance.UserSettings.TimeFormat;
            _TimeFormat.Select(0, 0);

            _DecimalSeparator.SuspendLayout();
            _DecimalSeparator.Items.Clear();
            _DecimalSeparator.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.decimal_separator.point"));
            _DecimalSeparator.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.decimal_separator.comma"));
            _DecimalSeparator.ResumeLayout();
            _DecimalSeparator.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _DecimalSeparator.SelectedIndex = (int)CConfiguration.Instance.UserSettings.DecimalSeparator;
            _DecimalSeparator.Select(0, 0);

            _DistUnit.SuspendLayout();
            _DistUnit.Items.Clear();
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.m"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.cm"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.mm"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.ft"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.in_1_32"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.ft_1_16"));
            _DistUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.distance.yd"));
            _DistUnit.ResumeLayout();
            _DistUnit.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _DistUnit.SelectedIndex = (int)CConfiguration.Instance.UserSettings.UnitDistance;
            _DistUnit.Select(0, 0);

            _AngleUnit.SuspendLayout();
            _AngleUnit.Items.Clear();
            _AngleUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.angle.grad"));
            _AngleUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.angle.grad_min_s"));
            _AngleUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.angle.gon"));
            _AngleUnit.ResumeLayout();
            _AngleUnit.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _AngleUnit.SelectedIndex = (int)CConfiguration.Instance.UserSettings.UnitAngle;
            _AngleUnit.Select(0, 0);

            _SlopeUnit.SuspendLayout();
            _SlopeUnit.Items.Clear();
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.percent"));
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.1toN"));
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.in_ft"));
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.grad"));
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.grad_min_s"));
            _SlopeUnit.Items.Add(CLocalization.Instance.GetLocalizedText("menu.settings.units.slope.gon"));
            _SlopeUnit.ResumeLayout();
            _SlopeUnit.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            _SlopeUnit.SelectedIndex = (int)CConfiguration.Instance.UserSettings.UnitSlope;
            _SlopeUnit.Select(0, 0);

            SetText(_LblChooseTimeFormat, "startup.settings.timeformat");
            SetText(_LblChooseLanguage, "startup.settings.language");
            SetText(_LblChangeTime, "startup.settings.time");
            SetText(_LblChangeDate, "startup.settings.date");
            SetText(_LblChooseSeparator, "startup.settings.decimal_separator");
            SetText(_LblChooseUnitDist, "startup.settings.distance");
            SetText(_LblChooseUnitAngle, "startup.settings.angle");
            SetText(_LblChooseUnitSlope, "startup.settings.slope");
        }

        /// <summary>
        /// Each step is wrapped on its own, so a failing font or text lookup leaves that label
        /// unchanged and does not stop the remaining labels.
        /// </summary>
        private void SetText(Label p_Label, string p_TextId)
        {
            try
            {
                p_Label.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
            }
            catch
            {
            }

            CLocalization.Instance.GetLocalizedText(p_TextId);

            try
            {
                p_Label.Text = CLocalization.Instance.GetLocalizedText(p_TextId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the list on mouse down, so a single tap anywhere on the box, including the text
        /// area, shows the choices.
        /// </summary>
        private void OnComboboxMouseDown(object p_Sender, MouseEventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            cbo.DroppedDown = true;
        }


        /// <summary>
        /// Shared by all six settings boxes.
        /// </summary>
        private void OnDropDownClosed(object p_Sender, EventArgs p_EventArgs)
        {
            _Dummy.Focus();
        }

        /// <summary>
        /// Also opens the list on Click, so the list appears for a click even when mouse down did
        /// not already open it.
        /// </summary>
        private void OnComboboxClick(object p_Sender, EventArgs p_EventArgs)
        {
            ComboBox cbo = (ComboBox)p_Sender;
            cbo.DroppedDown = true;
        }

        private void OnVisibleChanged(object p_Sender, EventArgs p_EventArgs)
        {
            // Activate and Deactivate change Visible, so the clock runs only while the panel is
            // shown.
            _ClockTimer.Enabled = Visible;
        }

        #endregion

        /// <summary>
        /// Scales the column positions from an 800-pixel design width, with float math truncated to
        /// int. At Width 800 the columns are 160 and 380. At 1024 they are 204 (from 204.8) and 486
        /// (from 486.4). The right-hand combo boxes are not moved here, because their Top|Right
        /// anchor keeps their distance to the right edge.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            int columnOneX = (int)(160.0F * Width / 800.0F);
            int columnTwoX = (int)(380.0F * Width / 800.0F);


            _Languages.Left    = columnOneX;
            _TimeFormat.Left   = columnOneX;
            _Time.Left         = columnOneX;
            _Date.Left         = columnOneX;

            _LblChooseUnitSlope.Left = columnTwoX;
            _LblChooseUnitDist.Left  = columnTwoX;
            _LblChooseUnitAngle.Left = columnTwoX;
            _LblChooseSeparator.Left = columnTwoX;
        }


        #region Component Designer generated code
        /// <summary>
        /// Setting the components in the dialog.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components holds only the clock timer, so disposing it stops further ticks. The
            // child controls are disposed by the base class.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region UI - Init
        /// <summary>
        /// Positions here are laid out for an 800x450 panel, before OnLoad scales Y and OnResize
        /// moves the columns.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._LblChooseTimeFormat = new System.Windows.Forms.Label();
            this._LblChangeTime = new System.Windows.Forms.Label();
            this._LblChooseLanguage = new System.Windows.Forms.Label();
            this._LblChangeDate = new System.Windows.Forms.Label();
            this._LblChooseSeparator = new System.Windows.Forms.Label();
            this._LblChooseUnitDist = new System.Windows.Forms.Label();
            this._LblChooseUnitAngle = new System.Windows.Forms.Label();
            this._LblChooseUnitSlope = new System.Windows.Forms.Label();
            this._Time = new System.Windows.Forms.Label();
            this._Date = new System.Windows.Forms.Label();
            this._ClockTimer = new System.Windows.Forms.Timer(this.components);
            this._SlopeUnit = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._AngleUnit = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._DistUnit = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._DecimalSeparator = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._TimeFormat = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._Languages = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this._BtnNextScreen = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._Dummy = new CyleNor.UserInterface.Controls.FontChangingCombobox();
            this.SuspendLayout();
            // 
            // _LblChooseTimeFormat
            // 
            this._LblChooseTimeFormat.AutoSize = true;
            this._LblChooseTimeFormat.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseTimeFormat.Location = new System.Drawing.Point(13, 150);
            this._LblChooseTimeFormat.Name = "_LblChooseTimeFormat";
            this._LblChooseTimeFormat.Size = new System.Drawing.Size(182, 42);
            this._LblChooseTimeFormat.TabIndex = 3;
            this._LblChooseTimeFormat.Text = "TimeFormat:";
            this._LblChooseTimeFormat.Click += new System.EventHandler(this.OnChooseTimeFormatClick);
            // 
            // _LblChangeTime
            // 
            this._LblChangeTime.AutoSize = true;
            this._LblChangeTime.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChangeTime.Location = new System.Drawing.Point(13, 208);
            this._LblChangeTime.Name = "_LblChangeTime";
            this._LblChangeTime.Size = new System.Drawing.Size(90, 42);
            this._LblChangeTime.TabIndex = 4;
            this._LblChangeTime.Tag = "Text 2";
            this._LblChangeTime.Text = "Time:";
            this._LblChangeTime.Click += new System.EventHandler(this.OnSetTimeClick);
            // 
            // _LblChooseLanguage
            // 
            this._LblChooseLanguage.AutoSize = true;
            this._LblChooseLanguage.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseLanguage.Location = new System.Drawing.Point(13, 92);
            this._LblChooseLanguage.Name = "_LblChooseLanguage";
            this._LblChooseLanguage.Size = new System.Drawing.Size(154, 42);
            this._LblChooseLanguage.TabIndex = 5;
            this._LblChooseLanguage.Text = "Language:";
            // 
            // _LblChangeDate
            // 
            this._LblChangeDate.AutoSize = true;
            this._LblChangeDate.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChangeDate.Location = new System.Drawing.Point(13, 266);
            this._LblChangeDate.Name = "_LblChangeDate";
            this._LblChangeDate.Size = new System.Drawing.Size(87, 42);
            this._LblChangeDate.TabIndex = 6;
            this._LblChangeDate.Text = "Date:";
            this._LblChangeDate.Click += new System.EventHandler(this.OnSetDateClick);
            // 
            // _LblChooseSeparator
            // 
            this._LblChooseSeparator.AutoSize = true;
            this._LblChooseSeparator.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseSeparator.Location = new System.Drawing.Point(380, 266);
            this._LblChooseSeparator.Name = "_LblChooseSeparator";
            this._LblChooseSeparator.Size = new System.Drawing.Size(204, 42);
            this._LblChooseSeparator.TabIndex = 0;
            this._LblChooseSeparator.Text = "DecSeparator:";
            // 
            // _LblChooseUnitDist
            // 
            this._LblChooseUnitDist.AutoSize = true;
            this._LblChooseUnitDist.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseUnitDist.Location = new System.Drawing.Point(380, 150);
            this._LblChooseUnitDist.Name = "_LblChooseUnitDist";
            this._LblChooseUnitDist.Size = new System.Drawing.Size(126, 42);
            this._LblChooseUnitDist.TabIndex = 0;
            this._LblChooseUnitDist.Text = "DistUnit:";
            // 
            // _LblChooseUnitAngle
            // 
            this._LblChooseUnitAngle.AutoSize = true;
            this._LblChooseUnitAngle.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseUnitAngle.Location = new System.Drawing.Point(380, 208);
            this._LblChooseUnitAngle.Name = "_LblChooseUnitAngle";
            this._LblChooseUnitAngle.Size = new System.Drawing.Size(148, 42);
            this._LblChooseUnitAngle.TabIndex = 8;
            this._LblChooseUnitAngle.Text = "DistAngle:";
            // 
            // _LblChooseUnitSlope
            // 
            this._LblChooseUnitSlope.AutoSize = true;
            this._LblChooseUnitSlope.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblChooseUnitSlope.Location = new System.Drawing.Point(381, 89);
            this._LblChooseUnitSlope.Name = "_LblChooseUnitSlope";
            this._LblChooseUnitSlope.Size = new System.Drawing.Size(148, 42);
            this._LblChooseUnitSlope.TabIndex = 9;
            this._LblChooseUnitSlope.Text = "DistSlope:";
            // 
            // _Time
            // 
            this._Time.Font = new System.Drawing.Font("Arial Narrow", 21.75F);
            this._Time.Location = new System.Drawing.Point(160, 208);
            this._Time.Name = "_Time";
            this._Time.Size = new System.Drawing.Size(208, 42);
            this._Time.TabIndex = 18;
            this._Time.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._Time.Click += new System.EventHandler(this.OnSetTimeClick);
            // 
            // _Date
            // 
            this._Date.Font = new System.Drawing.Font("Arial Narrow", 21.75F);
            this._Date.Location = new System.Drawing.Point(160, 266);
            this._Date.Name = "_Date";
            this._Date.Size = new System.Drawing.Size(208, 42);
            this._Date.TabIndex = 19;
            this._Date.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._Date.Click += new System.EventHandler(this.OnSetDateClick);
            // 
            // _ClockTimer
            // 
            this._ClockTimer.Interval = 2000;
            this._ClockTimer.Tick += new System.EventHandler(this.OnClockTimer);
            // 
            // _SlopeUnit
            // 
            this._SlopeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._SlopeUnit.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._SlopeUnit.FormattingEnabled = true;
            this._SlopeUnit.Location = new System.Drawing.Point(577, 89);
            this._SlopeUnit.Name = "_SlopeUnit";
            this._SlopeUnit.Size = new System.Drawing.Size(208, 41);
            this._SlopeUnit.TabIndex = 17;
            this._SlopeUnit.SelectedIndexChanged += new System.EventHandler(this.OnSlopeUnitChanged);
            this._SlopeUnit.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._SlopeUnit.Click += new System.EventHandler(this.OnComboboxClick);
            this._SlopeUnit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _AngleUnit
            // 
            this._AngleUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._AngleUnit.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._AngleUnit.FormattingEnabled = true;
            this._AngleUnit.Location = new System.Drawing.Point(576, 208);
            this._AngleUnit.Name = "_AngleUnit";
            this._AngleUnit.Size = new System.Drawing.Size(208, 41);
            this._AngleUnit.TabIndex = 16;
            this._AngleUnit.SelectedIndexChanged += new System.EventHandler(this.OnAngleUnitChanged);
            this._AngleUnit.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._AngleUnit.Click += new System.EventHandler(this.OnComboboxClick);
            this._AngleUnit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _DistUnit
            // 
            this._DistUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._DistUnit.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._DistUnit.FormattingEnabled = true;
            this._DistUnit.Location = new System.Drawing.Point(576, 150);
            this._DistUnit.Name = "_DistUnit";
            this._DistUnit.Size = new System.Drawing.Size(208, 41);
            this._DistUnit.TabIndex = 15;
            this._DistUnit.SelectedIndexChanged += new System.EventHandler(this.OnDistUnitChanged);
            this._DistUnit.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._DistUnit.Click += new System.EventHandler(this.OnComboboxClick);
            this._DistUnit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _DecimalSeparator
            // 
            this._DecimalSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._DecimalSeparator.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._DecimalSeparator.FormattingEnabled = true;
            this._DecimalSeparator.Location = new System.Drawing.Point(576, 266);
            this._DecimalSeparator.Name = "_DecimalSeparator";
            this._DecimalSeparator.Size = new System.Drawing.Size(208, 41);
            this._DecimalSeparator.TabIndex = 14;
            this._DecimalSeparator.SelectedIndexChanged += new System.EventHandler(this.OnDecSeparatorChanged);
            this._DecimalSeparator.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._DecimalSeparator.Click += new System.EventHandler(this.OnComboboxClick);
            this._DecimalSeparator.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _TimeFormat
            // 
            this._TimeFormat.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._TimeFormat.FormattingEnabled = true;
            this._TimeFormat.Location = new System.Drawing.Point(160, 150);
            this._TimeFormat.Name = "_TimeFormat";
            this._TimeFormat.Size = new System.Drawing.Size(208, 41);
            this._TimeFormat.TabIndex = 11;
            this._TimeFormat.SelectedIndexChanged += new System.EventHandler(this.OnTimeFormatChanged);
            this._TimeFormat.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._TimeFormat.Click += new System.EventHandler(this.OnComboboxClick);
            this._TimeFormat.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _Languages
            // 
            this._Languages.Font = new System.Drawing.Font("Arial Narrow", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._Languages.FormattingEnabled = true;
            this._Languages.Location = new System.Drawing.Point(160, 92);
            this._Languages.Name = "_Languages";
            this._Languages.Size = new System.Drawing.Size(208, 41);
            this._Languages.TabIndex = 10;
            this._Languages.SelectedIndexChanged += new System.EventHandler(this.OnLanguageChanged);
            this._Languages.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);
            this._Languages.Click += new System.EventHandler(this.OnComboboxClick);
            this._Languages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnComboboxMouseDown);
            // 
            // _BtnNextScreen
            // 
            this._BtnNextScreen.AdditionalSymbol = null;
            this._BtnNextScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._BtnNextScreen.ButtonIndex = 1;
            this._BtnNextScreen.Font = new System.Drawing.Font("Arial Narrow", 26.25F);
            this._BtnNextScreen.IconImage = null;
            this._BtnNextScreen.Location = new System.Drawing.Point(687, 340);
            this._BtnNextScreen.Name = "_BtnNextScreen";
            this._BtnNextScreen.RecessDepth = 0;
            this._BtnNextScreen.Size = new System.Drawing.Size(100, 75);
            this._BtnNextScreen.TabIndex = 7;
            this._BtnNextScreen.Text = "NEXT";
            this._BtnNextScreen.UseVisualStyleBackColor = true;
            this._BtnNextScreen.Click += new System.EventHandler(this.OnBtnNextScreen);
            // 
            // _Dummy
            // 
            this._Dummy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._Dummy.FormattingEnabled = true;
            this._Dummy.Location = new System.Drawing.Point(722, 350);
            this._Dummy.Name = "_Dummy";
            this._Dummy.Size = new System.Drawing.Size(10, 21);
            this._Dummy.TabIndex = 20;
            // 
            // CPnlStartupSetup0
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._Date);
            this.Controls.Add(this._Time);
            this.Controls.Add(this._SlopeUnit);
            this.Controls.Add(this._AngleUnit);
            this.Controls.Add(this._DistUnit);
            this.Controls.Add(this._DecimalSeparator);
            this.Controls.Add(this._TimeFormat);
            this.Controls.Add(this._Languages);
            this.Controls.Add(this._LblChooseUnitSlope);
            this.Controls.Add(this._LblChooseUnitAngle);
            this.Controls.Add(this._LblChangeDate);
            this.Controls.Add(this._LblChooseTimeFormat);
            this.Controls.Add(this._LblChooseLanguage);
            this.Controls.Add(this._LblChangeTime);
            this.Controls.Add(this._LblChooseSeparator);
            this.Controls.Add(this._LblChooseUnitDist);
            this.Controls.Add(this._BtnNextScreen);
            this.Controls.Add(this._Dummy);
            this.Name = "CPnlStartupSetup0";
            this.Size = new System.Drawing.Size(800, 450);
            this.Load += new System.EventHandler(this.OnLoad);
            this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
            this.Resize += new System.EventHandler(this.OnResize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
