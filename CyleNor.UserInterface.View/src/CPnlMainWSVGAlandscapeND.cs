/*
 * Builds the main user interface at a fixed 1024x600 size. The constructor creates each frame
 * control and positions it once from the constants, with no resize handling. The geometry methods
 * compute the application box, toolbox and result window rectangles from the constants rather than
 * from the current Width and Height. The rectangles they report therefore match the control
 * positions only while the panel stays 1024x600.
 */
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
using Timer = System.Threading.Timer;

namespace CyleNor.UserInterface.View
{
    //**************************************************************
    /// <summary>
    /// class for the main user interface framework on
    /// WSVGA landscape platforms
    /// </summary>
    //**************************************************************
    internal class CPnlMainWSVGAlandscapeND : CPnlMain
    {
        #region Constants

        // panel sizes
        private const int _PanelWith = 1024;
        /// <summary>
        /// All the other constants are pixel sizes for this panel, and the worked values below
        /// assume 1024x600.
        /// </summary>
        private const int _PanelHeight = 600;

        private const int _MainOperationBarWidth = 142;
        private const int _ToolboxWidth = 110;
        private const int _HeadlineHeight = 60;
        private const int _StatusbarHeight = 56;
        private const int _BaseLineHeight = 4;
        private const int _ResWindowHeight = 35;
        private const int _EnvStatusBarWidth = 180;
        /// <summary>
        /// GetResWindowGeometry arranges these sixteen windows as a left column of ten and a right
        /// column of six.
        /// </summary>
        private const int _ResultSelectionWindowCount = 16;

        #endregion

        #region Inherited Methods

        //******************************************************
        /// <summary>
        /// constructor of the main panel (1024x600)
        /// </summary>
        //******************************************************
        public CPnlMainWSVGAlandscapeND()
        {
            // panel size
            Top = 0;
            Left = 0;
            Width = _PanelWith;
            Height = _PanelHeight;
            BackColor = CConfiguration.Instance.GetColor(CColorID.Background);

            // main operation bar
            MainOperationBar = new CMainOperationBar();
            MainOperationBar.Top = 0;
            MainOperationBar.Left = 0;
            MainOperationBar.Width = _MainOperationBarWidth;
            // The operation bar fills the full panel height along the left edge.
            MainOperationBar.Height = _PanelHeight;

            // operation headline
            HeadlineND = new CHeadlineND();
            HeadlineND.Top = 0;
            HeadlineND.Left = _MainOperationBarWidth;
            HeadlineND.Width = this.Width - HeadlineND.Left;
            HeadlineND.Height = _HeadlineHeight;
            // The headline's exit button is given the same width as the toolbox column.
            HeadlineND.ButtonExitWidth = _ToolboxWidth;
            HeadlineND.ResultWindow.IconBtnWidth = _HeadlineHeight;

            // create result windows
            ResWindows = new CResultWindowSelection[_ResultSelectionWindowCount];
            // HeadlineND is already sized at this point, so GetResWindowGeometry uses its
            // 882-pixel width and gives windows 882*3/7 = 378 wide instead of the 294 fallback.
            // Creating the headline after this loop would change the window width.
            for (int i = 0; i < _ResultSelectionWindowCount; i++)
            {
                ResWindows[i] = new CResultWindowSelection();
                ResWindows[i].Location = GetResWindowGeometry(i).Location;
                ResWindows[i].Size = GetResWindowGeometry(i).Size;
                ResWindows[i].BorderStyle = BorderStyle.FixedSingle;
                ResWindows[i].IconBtnWidth = _HeadlineHeight;
                Controls.Add(ResWindows[i]);
            }

            // environment status bar
            EnvStatusBar = new CEnvStatusBar();
            System.Drawing.Size statusBarSize = new System.Drawing.Size(_EnvStatusBarWidth, _StatusbarHeight);
            EnvStatusBar.Size = statusBarSize;
            EnvStatusBar.Top = Height - EnvStatusBar.Height;  // move status bar to the bottom
            // At 1024x600 the environment bar spans x 734 to 914 and y 544 to 600, so it ends
            // where the toolbox column starts.
            EnvStatusBar.Left = Width - EnvStatusBar.Width - _ToolboxWidth;

            // application status bar
            AppStatusBar = new CAppStatusBar();
            // The application bar fills the rest of the bottom strip to the left of the
            // environment bar: 1024-180-142-110 = 592 wide, starting at x 142.
            AppStatusBar.Width = this.Width - EnvStatusBar.Width - MainOperationBar.Width - _ToolboxWidth;
            AppStatusBar.Height = _StatusbarHeight;
            AppStatusBar.Top = this.Height - EnvStatusBar.Height;
            AppStatusBar.Left = MainOperationBar.Width;

            Font menuFont = CConfiguration.Instance.SystemSettings.MenuFont;
            Font menuFontActive = CConfiguration.Instance.SystemSettings.MenuFontActive;
            // menu panel
            PnlMenu = new CPnlMenu(menuFont, new SimpleCommandDelegate(CloseMenu));
            PnlMenu.Visible = false;
            PnlMenu.Left = _MainOperationBarWidth;
            PnlMenu.Top = _HeadlineHeight;
            // The menu area lies between the headline and the base line and is 480 high. It is 882
            // wide, so it also covers the toolbox column.
            PnlMenu.Height = Height - _HeadlineHeight - _StatusbarHeight - _BaseLineHeight;
            PnlMenu.Width = this.Width - _MainOperationBarWidth;
            
            
            // right application toolbox
            AppToolbox = new CAppToolBox();
            // Both toolboxes take the right column from below the headline to the bottom edge,
            // which is (914, 60, 110, 540).
            AppToolbox.Location = GetToolboxGeometry().Location;
            AppToolbox.Size = GetToolboxGeometry().Size;

            // alternative toolbox purely for alignment purposes
            AlternativeToolbox = new CPnlAlternativeToolbox();
            AlternativeToolbox.Location = GetToolboxGeometry().Location;
            AlternativeToolbox.Size = GetToolboxGeometry().Size;
            AlternativeToolbox.Enabled = false;
            AlternativeToolbox.Visible = false;


            // base line gradient
            BaseLine = new CPnlGradient();
            BaseLine.Vertical = false;
            BaseLine.Color1 = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_1);
            BaseLine.Color2 = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_2);
            BaseLine.Left = _MainOperationBarWidth;
            // The base line sits just above the status bars at y 540. It is 772 wide, the same
            // width as the application box.
            BaseLine.Top = this.Height - EnvStatusBar.Height - _BaseLineHeight;
            BaseLine.Height = _BaseLineHeight;
            BaseLine.Width = this.Width - _MainOperationBarWidth - _ToolboxWidth;
        }

        //*******************************************************
        /// <summary>
        /// returns the geometry of the application box
        /// </summary>
        /// <returns></returns>
        //*******************************************************
        internal override Rectangle GetAppBoxGeometry()
        {
            // With these constants the box is (142, 60, 772, 480), the space left between the
            // operation bar, headline, toolbox and base line.
            return new Rectangle(_MainOperationBarWidth, _HeadlineHeight, _PanelWith - _MainOperationBarWidth - _ToolboxWidth, _PanelHeight - _HeadlineHeight - _StatusbarHeight - _BaseLineHeight);
        }

        //*******************************************************
        /// <summary>
        /// returns the geometry of the toolbox
        /// </summary>
        /// <returns></returns>
        //*******************************************************
        internal override Rectangle GetToolboxGeometry()
        {
            return new Rectangle(_PanelWith - _ToolboxWidth, _HeadlineHeight, _ToolboxWidth, _PanelHeight - _HeadlineHeight);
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
            // value 294 applies only while HeadlineND is unassigned.
            int ww = (HeadlineND != null) ? HeadlineND.Width * 3 / 7 : 294;

            // Indices 0 to 9 stack down the left column from y 60 in 35-pixel steps. Higher
            // indices restart at y 60 in a column shifted right by one window width, so index 11
            // is at (520, 95).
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
