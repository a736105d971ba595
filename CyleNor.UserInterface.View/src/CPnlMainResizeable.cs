/*
 * Builds the main user interface frame so that it can be resized, with every pixel size scaled to
 * the platform's display factor. The constructor first computes the scaled sizes and then creates
 * each frame control. Next it runs OnResize once, and after that the Resize event runs it again
 * each time the panel changes size. OnResize positions every control from the current Width and
 * Height. The three geometry overrides also use the current size, so the rectangles they report
 * match the latest layout. The minimum size keeps the panel from shrinking below the scaled
 * 800x480 layout.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CyleNor.Application.MainController;
using CyleNor.Application.Viewfinder;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Application.Common;
using CyleNor.UserInterface.Common;
using CyleNor.Application.Viewfinder.UserInterface;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.View
{
    //*****************************************************
    /// <summary>
    /// class for the main user interface framework, with
    /// resizable dimensions.
    /// </summary>
    //*****************************************************
    internal class CPnlMainResizeable : CPnlMain
    {
        #region Attributes

        //-------------------------------------------------
        // layout parameters
        private int _MinWidth = 800;
        /// <summary>
        /// These defaults describe the 800x480 layout at a scaling factor of 1. InitDimensions
        /// overwrites each of these fields before any control is created.
        /// </summary>
        private int _MinHeight = 480;
        private int _MainOperationBarWidth = 111;
        private int _ToolboxWidth = 85;
        private int _HeadlineHeight = 50;
        private int _StatusbarHeight = 46;
        private int _BaseLineHeight = 4;
        private int _ResWindowHeight = 35;
        private int _EnvStatusBarWidth = 170;
        /// <summary>
        /// This count sizes ResWindows and bounds every loop over it. GetResWindowGeometry puts
        /// indices 0 to 9 in a left column and the rest in a right column, so with 16 windows the
        /// right column has six rows.
        /// </summary>
        private int _ResultSelectionWindowCount = 16;

        #endregion

        #region Inherited Methods

        //******************************************************
        /// <summary>
        /// constructor of the main panel (800x480)
        /// </summary>
        //******************************************************
        public CPnlMainResizeable()
        {
            // initialize dimensions
            InitDimensions();
            // set panel size
            Top = 0;
            Left = 0;
            // MinimumSize copies this size, so the panel cannot be sized below the scaled minimum.
            // This keeps the widths that OnResize subtracts positive: at 800 wide the application
            // status bar gets 800-170-111-85 = 434.
            Size = new Size(_MinWidth, _MinHeight);
            MinimumSize = Size;
            BackColor = CConfiguration.Instance.GetColor(CColorID.Background);
            // The handler is subscribed only after Size is set. Setting Size therefore does not
            // run OnResize while the child controls it moves are still null.
            this.Resize += OnResize;

            // create controls
            MainOperationBar = new CMainOperationBar();
            HeadlineND = new CHeadlineND();

            // create result windows
            ResWindows = new CResultWindowSelection[_ResultSelectionWindowCount];
            // The result windows are only created and added here. Their positions and sizes come
            // from OnResize.
            for (int i = 0; i < _ResultSelectionWindowCount; i++)
            {
                ResWindows[i] = new CResultWindowSelection();
                ResWindows[i].BorderStyle = BorderStyle.FixedSingle;
                Controls.Add(ResWindows[i]);
            }

            EnvStatusBar = new CEnvStatusBar();
            AppStatusBar = new CAppStatusBar();
            PnlMenu = new CPnlMenu(CConfiguration.Instance.SystemSettings.MenuFont, new SimpleCommandDelegate(CloseMenu));
            PnlMenu.Visible = false;
            AppToolbox = new CAppToolBox();

            AlternativeToolbox = new CPnlAlternativeToolbox();
            AlternativeToolbox.Enabled = false;
            AlternativeToolbox.Visible = false;

            BaseLine = new CPnlGradient();
            BaseLine.Vertical = false;
            BaseLine.Color1 = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_1);
            BaseLine.Color2 = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_2);

            SetupPanel = new CPnlSetup();
            SetupPanel.BringToFront();
            EnvStatusBar.BringToFront();

            // This first layout pass must run after every control that OnResize touches has been
            // constructed, or OnResize would dereference null. Later passes come from the Resize
            // event.
            OnResize(this, null);

            // the application views, behind the controls above
            _ApplicationViews.CreateApplicationBoxes();
        }

        //******************************************************
        /// <summary>
        /// resize the user interface elements
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_EventArgs"></param>
        //******************************************************
        private void OnResize(object p_Sender, EventArgs p_EventArgs)
        {
            // operation bar
            MainOperationBar.Top = 0;
            MainOperationBar.Left = 0;
            MainOperationBar.Width = _MainOperationBarWidth;
            // The operation bar fills the full height at the left edge, and every other element
            // starts at x = _MainOperationBarWidth.
            MainOperationBar.Height = Height;

            // operation headline
            HeadlineND.Top = 0;
            HeadlineND.Left = _MainOperationBarWidth;
            HeadlineND.Width = Width - HeadlineND.Left;
            HeadlineND.Height = _HeadlineHeight;
            HeadlineND.ResultWindow.IconBtnWidth = _HeadlineHeight;

            // adjust result selection windows
            for (int i = 0; i < _ResultSelectionWindowCount; i++)
            {
                // GetResWindowGeometry reads HeadlineND.Width, which was updated just above, so
                // the windows follow the new headline width. At 800 wide the headline is 689, so
                // each window is 689*3/7 = 295 pixels wide.
                ResWindows[i].Location = GetResWindowGeometry(i).Location;
                ResWindows[i].Size = GetResWindowGeometry(i).Size;
                ResWindows[i].IconBtnWidth = _HeadlineHeight;
            }

            // align status bar
            Size statusBarSize = new Size(_EnvStatusBarWidth, _StatusbarHeight);
            EnvStatusBar.Size = statusBarSize;
            // Both status bars sit in the bottom strip between the operation bar and the toolbox
            // column. At 800x480 the environment bar spans x 545 to 715 and the application bar x
            // 111 to 545, both starting at y 434.
            EnvStatusBar.Top = Height - EnvStatusBar.Height;
            EnvStatusBar.Left = Width - EnvStatusBar.Width - _ToolboxWidth;
            AppStatusBar.Width = Width - EnvStatusBar.Width - MainOperationBar.Width - _ToolboxWidth;
            AppStatusBar.Height = _StatusbarHeight;
            AppStatusBar.Top = Height - EnvStatusBar.Height;
            AppStatusBar.Left = MainOperationBar.Width;

            // align menu panel
            PnlMenu.Left = _MainOperationBarWidth;
            PnlMenu.Top = _HeadlineHeight;
            // The menu covers the area between the headline and the base line. Only the operation
            // bar width is subtracted, so the menu also covers the toolbox column: 689x380 at
            // 800x480.
            PnlMenu.Height = Height - _HeadlineHeight - _StatusbarHeight - _BaseLineHeight;
            PnlMenu.Width = Width - _MainOperationBarWidth;

            // align toolbox
            AppToolbox.Location = GetToolboxGeometry().Location;
            AppToolbox.Size = GetToolboxGeometry().Size;
            AlternativeToolbox.Location = GetToolboxGeometry().Location;
            AlternativeToolbox.Size = GetToolboxGeometry().Size;

            // align base line
            BaseLine.Left = _MainOperationBarWidth;
            // The base line sits directly above the status bars, at y 430 for a 480-pixel-high
            // panel, and it has the same width as the application box.
            BaseLine.Top = Height - EnvStatusBar.Height - _BaseLineHeight;
            BaseLine.Height = _BaseLineHeight;
            BaseLine.Width = Width - _MainOperationBarWidth - _ToolboxWidth;

            // align setup panel
            SetupPanel.Width = Width;
            SetupPanel.Height = Height;
            // The setup panel covers the whole panel, but its upper part stops one status bar
            // height above the bottom edge.
            SetupPanel.UpperPnl.Height = Height - EnvStatusBar.Height;

            // align application views
            _ApplicationViews.Resize(GetAppBoxGeometry());
        }

        //*******************************************************
        /// <summary>
        /// initializes all layout/dimension parameters
        /// </summary>
        //*******************************************************
        private void InitDimensions()
        {
            // adjust dimensions to display scaling factor
            float displayScaling = (CConfiguration.Instance.Platform != null) ? CConfiguration.Instance.Platform.GetDisplayScalingFactor() : 1.0f;
            _MinWidth = (int)(800.0f * displayScaling);
            _MinHeight = (int)(480.0f * displayScaling);
            _MainOperationBarWidth = (int)(111.0f * displayScaling);
            _ToolboxWidth = (int)(85.0f * displayScaling);
            _HeadlineHeight = (int)(50.0f * displayScaling);
            _StatusbarHeight = (int)(46.0f * displayScaling);
            _BaseLineHeight = (int)(4.0f * displayScaling);
            _ResWindowHeight = (int)(35.0f * displayScaling);
            _EnvStatusBarWidth = (int)(170.0f * displayScaling);
            _ResultSelectionWindowCount = 16;
        }

        //*******************************************************
        /// <summary>
        /// returns the geometry of the application box
        /// </summary>
        /// <returns></returns>
        //*******************************************************
        internal override Rectangle GetAppBoxGeometry()
        {
            // Math.Max keeps both sides at least 1 even when Width or Height falls below the fixed
            // bars. At 800x480 the box is (111, 50, 604, 380).
            return new Rectangle(_MainOperationBarWidth, _HeadlineHeight, Math.Max(1, Width - _MainOperationBarWidth - _ToolboxWidth), Math.Max(1, Height - _HeadlineHeight - _StatusbarHeight - _BaseLineHeight));
        }

        //*******************************************************
        /// <summary>
        /// returns the geometry of the toolbox
        /// </summary>
        /// <returns></returns>
        //*******************************************************
        internal override Rectangle GetToolboxGeometry()
        {
            // This is computed from the current Width and Height, so it reflects the layout at the
            // time of the call.
            return new Rectangle(Width - _ToolboxWidth, _HeadlineHeight, _ToolboxWidth, Height - _HeadlineHeight);
        }

        //*******************************************************
        /// <summary>
        /// returns the geometry of a result window
        /// </summary>
        /// <param name="p_Index"></param>
        /// <returns></returns>
        //*******************************************************
        internal override Rectangle GetResWindowGeometry(int p_Index)
        {
            // Each window is three sevenths of the headline width, using integer division. The
            // value 294 is used only while HeadlineND has not been assigned.
            int ww = (HeadlineND != null) ? HeadlineND.Width * 3 / 7 : 294;

            // Indices 0 to 9 stack down the left column in _ResWindowHeight steps below the
            // headline. Higher indices restart at the headline in a second column shifted right by
            // one window width, so at 800 wide index 12 lands at (406, 120).
            if (p_Index < 10)
            {
                return new Rectangle(_MainOperationBarWidth, (_HeadlineHeight + p_Index * _ResWindowHeight), ww, _ResWindowHeight);
            }
            else
            {
                return new Rectangle((_MainOperationBarWidth + ww), (_HeadlineHeight + (p_Index - 10) * _ResWindowHeight), ww, _ResWindowHeight);
            }
        }

        #endregion
    }
}
