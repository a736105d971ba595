/*
 * Shows up to ten tool buttons as two stacked pages of five above a full-width page-switch button,
 * and keeps each button's image, text, lock and enabled state in step with the CAppTool at the
 * same index in Tools. Assigning Tools moves the ToolStateChanged subscriptions to the new tools,
 * returns to page 0 and refreshes every button. Later state changes arrive through
 * OnToolStateChanged, possibly from another thread. The page-switch button is enabled only while
 * the second page holds an enabled tool. Clicking a tool hides the result selection, queues the
 * tool and returns to page 0, and every resize recomputes the layout from the display scaling
 * factor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using CyleNor.ImportExport.Interface;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Collection of tool buttons. 
    /// Every button fires an event that can be subscribed.
    /// </summary>
    public class CAppToolBox : UserControl
    {
        #region private constants

        protected const int _NumberOfButtons = 6;
        private const int _ToolsPerPageCount = 5;
        private const int _WrenchButtonHeightWVGA = 50;
        /// <summary>
        /// Integer division gives the page count: ((6 - 1) / 5) + 1 = 2, so ten tool buttons are
        /// built in total.
        /// </summary>
        private const int _ToolPageCount = ((_NumberOfButtons-1)/_ToolsPerPageCount) + 1;

        #endregion

        #region events

        #endregion
        
        #region members

        /// <summary>
        /// For every Button in the Toolbox the respective Tool is referenced.
        /// All Icon and Image properties are transferred to the Buttons on
        /// Setting the tools property.
        /// </summary>
        protected int _CurrentPage;
        /// <summary>
        /// Tool i drives _ToolButtons[i]. The list is filled page by page, so button i sits on page
        /// i / 5 in slot i % 5; for example, index 7 is page 1, slot 2.
        /// </summary>
        protected CAppTool[] _Tools;	
		protected List<CRoundedButton> _ToolButtons = new List<CRoundedButton>();
		private CRoundedButton _ToolPageButton;
        /// <summary>
        /// One icon per page, shown on the page-switch button while that page is current; the
        /// constructor fills both entries.
        /// </summary>
        protected Image[] _PageIcons = new Image[_ToolPageCount];
        private Panel[] _ToolPages = new Panel[_ToolPageCount];

        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// Get/Set for an array with the Tools that have to show.
        /// </summary>
        public CAppTool[] Tools
        {
            get { return _Tools; }
            set
            {
                // Only the reference is compared, so assigning the same array again does nothing;
                // a changed set of tools has to come in a new array to refresh the buttons.
                if (_Tools != value)
                {
                    // The old tools are detached before the array is replaced, otherwise they
                    // would keep calling OnToolStateChanged on this box. The new array must hold
                    // at least ten entries, since SetTools and GetEnabledInToolPage index up to 9;
                    // null entries hide their button.
                    RemoveButtonStateChangedHandler();
                    _Tools = value;
                    AddButtonStateChangedHandler();
                    SetPage(0);
                    SetWrenchStatus();
                    SetTools();
                }
            }
        }

        #region constuctors

        /// <summary>
        /// Initializes the Buttons and registers the Event Handlers
        /// for the Buttons.
        /// </summary>
        public CAppToolBox()
        {
            InitializeComponent();

            if (CConfiguration.Instance != null)
                this.BackColor = CConfiguration.Instance.GetColor(CColorID.OperationPanel);

            _PageIcons[0] = CImageLoader.Load("./images/app/wrench2.png");
            _PageIcons[1] = CImageLoader.Load("./images/app/wrench1.png");

            AddButtons();
            // initialize pages
            _CurrentPage = _ToolPageCount - 1;
            // _CurrentPage was first set to the last page so that SetPage(0) sees a different
            // index and hides page 1. New panels start visible, and with _CurrentPage left at 0
            // both pages would stay shown.
            SetPage(0);
        }
        
        #endregion

        /// <summary>
        /// Adds the tool buttons.
        /// </summary>
        protected virtual void AddButtons()
        {
            // Without a configuration instance the buttons use fixed grey shades.
            Color LightColor = CConfiguration.Instance != null ? CConfiguration.Instance.GetColor(CColorID.Background) : Color.LightGray;
            Color DarkColor = CConfiguration.Instance != null ? CConfiguration.Instance.GetColor(CColorID.BackgroundDark) : Color.Gray;

            _ToolPageButton = new CRoundedButton();
            _ToolPageButton.Name = "_ToolPageButton";
            _ToolPageButton.BackColor = DarkColor;
            _ToolPageButton.Click += new EventHandler(OnChangePage);
            _ToolPageButton.BevelHeight = 1;
            this.Controls.Add(_ToolPageButton);

            // Buttons are added to _ToolButtons page by page, so the list index equals i * 5 + j
            // and matches the tool index.
            for (int i = 0; i < _ToolPageCount; ++i)
            {
                _ToolPages[i] = new Panel();

                for (int j = 0; j < _ToolsPerPageCount; ++j)
                {
                    CRoundedButton Item = new CRoundedButton();
                    Item.BackColor = LightColor;
                    Item.Click += new EventHandler(OnToolClicked);
                    Item.BevelHeight = 1;
                    _ToolPages[i].Controls.Add(Item);
                    _ToolButtons.Add(Item);
                }
            }

            // _Tools is still null when this runs from the constructor, so every tool button stays
            // hidden until Tools is assigned.
            SetTools();
            foreach (Panel Page in _ToolPages)
            {
                this.Controls.Add(Page);
            }
        }

        private void RemoveButtonStateChangedHandler()
        {
            if (_Tools != null)
            {
                foreach (CAppTool Tool in _Tools)
                {
                    if (Tool != null)
                    {
                        Tool.ToolStateChanged -= this.OnToolStateChanged;
                    }
                }
            }
        }

        private void AddButtonStateChangedHandler()
        {
            if (_Tools != null)
            {
                foreach (CAppTool Tool in _Tools)
                {
                    if (Tool != null)
                    {
                        Tool.ToolStateChanged += this.OnToolStateChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the button of the tool whose state has changed.
        /// </summary>
        /// <param name="p_Sender"></param>
        protected void OnToolStateChanged(object p_Sender)
        {
            // Tool state may change on a worker thread. Invoke re-enters this method on the UI
            // thread and blocks until it finishes.
            if (InvokeRequired)
            {
                Invoke(new CAppTool.ToolStateChangedHandler(OnToolStateChanged), new[] { p_Sender });
                return;
            }

            if (_Tools != null)
            {
                for (Int32 i = 0; i < _Tools.Length; i++)
                {
                    // The button at the same index as the sending tool takes over both its lock
                    // and its enabled state.
                    if (_Tools[i] == (CAppTool)p_Sender)
                    {
                        CRoundedButton Button = _ToolButtons[i];
                        if (Button.Locked != _Tools[i].Locked)
                        {
                            Button.Locked = _Tools[i].Locked;
                        }
                        Button.Enabled = _Tools[i].Enabled;
                    }
                }
                // Any state change can alter whether page 2 has an enabled tool, so the
                // page-switch button is re-evaluated even when no tool matched.
                SetWrenchStatus();
            }
        }

        private bool GetEnabledInToolPage(Int32 p_Page)
        {
            if (_Tools == null)
            {
                return (false);
            }
            // Page p covers tools p*5 to p*5+4; for example, page 1 checks indices 5 to 9. The
            // result is true as soon as one non-null tool is enabled.
            Int32 Offset = p_Page * _ToolsPerPageCount;
            for (Int32 i = 0; i < _ToolsPerPageCount; i++)
            {
                Int32 TI = Offset + i;
                if (_Tools[TI] != null && _Tools[TI].Enabled)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Sets wrench status depending on the status of tools
        /// </summary>
        private void SetWrenchStatus()
        {
            bool toolPage1Enabled = GetEnabledInToolPage(0);
            bool toolPage2Enabled = GetEnabledInToolPage(1);
            // The switch button is usable only while the whole box is enabled and the second page
            // has an enabled tool; the first page's result does not affect it.
            _ToolPageButton.Enabled = Enabled && toolPage2Enabled;
            _ToolPageButton.Invalidate();
            // If page 2 loses all its enabled tools while it is shown, the box returns to page 0,
            // since the now disabled switch button could not do so.
            if (!toolPage2Enabled && _CurrentPage == 1)
            {
                SetPage(0);
            }
        }

        /// <summary>
        /// Wired to EnabledChanged in InitializeComponent, so disabling the whole box also disables
        /// the page-switch button.
        /// </summary>
        private void OnEnabledChanged(object p_Sender, EventArgs p_EventArgs)
        {
            SetWrenchStatus();
        }

        /// <summary>
        /// Assigns images to the Buttons in the ToolBox.
        /// </summary>
        protected void SetTools()
        {
            for (Int32 i = 0; i < _ToolButtons.Count; i++)
            {
                CAppTool Tool = null;
                CRoundedButton Button = _ToolButtons[i];
                if (_Tools != null)
                {
                    Tool = _Tools[i];
                }
                if (Tool != null)
                {
                    Button.IconImage = Tool.Image;
                    Button.Locked = Tool.Locked;
                    Button.LockedImage = Tool.LockedImage;
                    // A button without an image falls back to a numbered label; for example, index
                    // 7 shows "Tool 7".
                    Button.Text = Tool.Image != null ? string.Empty : string.Format("Tool {0}", i);
                    Button.Enabled = Tool.Enabled;
                    Button.Visible = true;
                }
                else
                {
                    // A null tool, or a missing Tools array, hides the button instead of leaving a
                    // blank one.
                    Button.Visible = false;
                }
            }
        }

        protected virtual void ResizeButtons()
        {
            // Requires CConfiguration.Instance. The switch height scales from 50; for example, a
            // factor of 1.5 gives 75 pixels.
            var scale = CConfiguration.Instance.Platform.GetDisplayScalingFactor();
        	var wrenchButtonHeight = (int)(_WrenchButtonHeightWVGA*scale);
            _ToolPageButton.Location = new Point(0, this.Height - wrenchButtonHeight);
            _ToolPageButton.Size = new Size(this.Width, wrenchButtonHeight);
            Point PagesPosition = new Point(0, 0);
            // Both pages share the same bounds above the switch button; only their visibility
            // tells them apart.
            Size PagesSize = new Size(this.Width, this.Height - wrenchButtonHeight);
            for (int i = 0; i < _ToolPageCount; ++i)
            {
                _ToolPages[i].Location = PagesPosition;
                _ToolPages[i].Size = PagesSize;
            }
            // Integer division leaves any remainder unused at the bottom of each page. The default
            // height of 260 at factor 1 gives (260 - 50) / 5 = 42 with nothing left over, while a
            // height of 261 would leave 1 pixel.
            int ButtonHeight = (this.Height - wrenchButtonHeight) / _ToolsPerPageCount;
            for (int i = 0; i < _ToolPageCount; ++i)
            {
                for (int j = 0; j < _ToolsPerPageCount; ++j)
                {
                    CRoundedButton Button = _ToolButtons[j + i * _ToolsPerPageCount];
                    // Locations are relative to the page panel, so each page stacks its five
                    // buttons from y = 0.
                    Button.Location = new Point(0, ButtonHeight * j);
                    Button.Size = new Size(this.Width, ButtonHeight);
                }
            }
        }

        protected void OnToolBoxResize(object p_Sender, EventArgs p_EventArgs)
        {
            ResizeButtons();
        }

        protected void OnToolClicked(object p_Sender, EventArgs p_EventArgs)
        {
            // The hide-result-selection message is sent and awaited before the tool is queued, so
            // the selection is gone first.
            CMessageHideResultSelection Message = new CMessageHideResultSelection(this);
            CDispatcher.Instance.SendMessageAsync(Message).Synchronize();
            
            // The button's list index is also the tool index, because both follow the same
            // page-by-page order.
            Int32 Index = _ToolButtons.IndexOf((CRoundedButton)p_Sender);
            if (_Tools[Index] != null)
            {
                Tools[Index].ExecuteOnQueue();
            }
            // Every click returns to page 0 and refreshes all buttons from the tools.
            SetPage(0);
            SetTools();
        }
        
        private void SetPage(int p_PageIndex)
        {
            if (p_PageIndex != _CurrentPage)
            {
                // The new page is shown before the old one is hidden. When the index is unchanged,
                // only the switch icon is refreshed.
                _ToolPages[p_PageIndex].Visible = true;
                _ToolPages[_CurrentPage].Visible = false;
            }
            _CurrentPage = p_PageIndex;
            _ToolPageButton.IconImage = _PageIcons[_CurrentPage];
        }

        protected void OnChangePage(object sender, EventArgs e)
        {
            // Cycles through the pages: with two pages, 0 goes to 1 and 1 wraps to 0.
            SetPage((_CurrentPage + 1)%_ToolPageCount);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                RemoveButtonStateChangedHandler();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoScaleMode is None because ResizeButtons scales the layout itself. The Resize handler
        /// is attached after the default size is set, so it does not run before AddButtons has
        /// created the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "CAppToolBox";
            this.Size = new System.Drawing.Size(141, 260);
            this.Resize += new System.EventHandler(this.OnToolBoxResize);
            this.ResumeLayout(false);
            this.EnabledChanged += new System.EventHandler(this.OnEnabledChanged);
        }
    }
}
