/*
 * Shows a column of six round buttons, one per tool in the observed tool case, and keeps each
 * button matched to its tool by position. Setting ObservedTools moves the ToolStateChanged
 * subscriptions from the old tools to the new ones, then copies each tool's image, text, locked
 * and enabled state onto its button. State changes raised on other threads are marshalled to the
 * UI thread before the button is updated. A click looks up the button's index and queues that
 * tool's Execute on the tool case's work item queue, so the action runs off the UI thread.
 */
using CyleNor.Application.Common;
using CyleNor.Application.Viewfinder.UserInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;
using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace CyleNor.UserInterface.View
{
    public class CPnlAlternativeToolbox : UserControl
    {
        private const Int32 _NumberOfButtons = 6;

        private CToolCase _ObservedTools;
        private CAppTool[] _Tools;

        private IWorkItemQueue _WorkItemQueue;

        private IContainer components;

        public CToolCase ObservedTools 
        { 
            get
            {
                return _ObservedTools;
            }
            set
            {
                // Unsubscribing has to happen before _Tools is replaced, because
                // RemoveButtonStateChangedHandler walks the old array; otherwise the old tools
                // would keep raising events into this panel.
                if (_ObservedTools != value)
                {
                    RemoveButtonStateChangedHandler();
                    _ObservedTools = value;
                    _WorkItemQueue = _ObservedTools.WorkItemQueue;
                    _Tools = (CAppTool[])_ObservedTools.Tools;
                    AddButtonStateChangedHandler();
                    SetTools();
                }
            }
        }

        public CPnlAlternativeToolbox()
        {
            // InitializeComponent runs first so that the size and Resize handler exist before the
            // buttons are laid out. SetTools in AddButtons does nothing here, because _Tools is
            // still null.
            InitializeComponent();
            BackColor = CConfiguration.Instance.GetColor(CColorID.OperationPanel);
            AddButtons();
        }

        private void AddButtons()
        {
            // Buttons are added in index order and nothing else is added to Controls. SetTools,
            // OnToolStateChanged and OnToolClicked all depend on Controls[i] being the button for
            // _Tools[i].
            for (int i = 0; i < _NumberOfButtons; ++i)
            {
                CRoundedButton roundButton = new CRoundedButton();
                roundButton.BackColor = CConfiguration.Instance.GetColor(CColorID.Background);
                roundButton.Click += OnToolClicked;
                roundButton.BevelHeight = 1;
                Controls.Add(roundButton);
            }

            SetTools();
            ResizeButtons();
        }

        private void SetTools()
        {
            if (_Tools != null)
            {
                // Reads _Tools[0] to _Tools[5], so the tool array needs at least six entries. A
                // null entry hides its button.
                for (int i = 0; i < _NumberOfButtons; ++i)
                {
                    CRoundedButton currentButton = ((CRoundedButton)Controls[i]);
                    CAppTool currentTool = _Tools[i];

                    if (currentTool != null)
                    {
                        currentButton.IconImage = currentTool.Image;
                        currentButton.Locked = currentTool.Locked;
                        currentButton.LockedImage = currentTool.LockedImage;

                        if (currentTool.Image != null)
                        {
                            currentButton.Text = " ";
                        }
                        else
                        {
                            // Without an image, the button is labelled by its index; for example,
                            // a tool at index 2 shows "Tool 2".
                            currentButton.Text = "Tool " + i.ToString();
                        }
                        currentButton.Enabled = currentTool.Enabled;
                        currentButton.Visible = true;
                    }
                    else
                    {
                        currentButton.Visible = false;
                    }
                }
            }
        }

        private void RemoveButtonStateChangedHandler()
        {
            if (_Tools != null)
            {
                foreach (CAppTool currentButton in _Tools)
                {
                    if (currentButton != null)
                    {
                        currentButton.ToolStateChanged -= OnToolStateChanged;
                    }
                }
            }
        }

        private void AddButtonStateChangedHandler()
        {
            if (_Tools != null)
            {
                foreach (CAppTool currentButton in _Tools)
                {
                    if (currentButton != null)
                    {
                        currentButton.ToolStateChanged += OnToolStateChanged;
                    }
                }
            }
        }
        
        private void OnToolStateChanged(object p_Sender)
        {
            if (InvokeRequired)
            {
                CAppTool.ToolStateChangedHandler handler = OnToolStateChanged;
                // Invoke blocks the raising thread until the UI thread has updated the button.
                Invoke(handler, new object[] { p_Sender });
            }
            else
            {
                if (_Tools != null)
                {
                    for (int i = 0; i < _NumberOfButtons; ++i)
                    {
                        // Matches by reference and updates only Locked and Enabled; the image and
                        // text stay as SetTools set them.
                        if (_Tools[i] == (CAppTool)p_Sender)
                        {
                            CRoundedButton currentButton = ((CRoundedButton)Controls[i]);
                            currentButton.Locked = _Tools[i].Locked;
                            currentButton.Enabled = _Tools[i].Enabled;
                        }
                    }
                }
            }
        }

        private void ResizeButtons()
        {
            // Integer division gives every button the same height. At the default 408 pixels each
            // button is 68 high, with tops at 0, 68, up to 340. Any remainder is left as an empty
            // strip at the bottom.
            int height = Height / _NumberOfButtons;
            int counter = 0;
            foreach (Control control in Controls)
            {
                // Only controls that are a Button are placed, and counter advances only for those.
                if (control is Button)
                {
                    Button button = (Button)control;
                    button.Left = 0;
                    button.Top = counter * height;
                    button.Height = height;
                    button.Width = Width;

                    counter++;
                }
            }
        }
        
        private void OnResize(object sender, EventArgs e)
        {
            ResizeButtons();
        }

        private void OnToolClicked(object sender, EventArgs e)
        {
            int index = Controls.IndexOf((Control)sender);
            if (_Tools[index] != null)
            {
                // Execute serves as the WaitCallback, and the queue is given the label
                // "AlternativeTool" and a null state argument.
                WaitCallback callback = _Tools[index].Execute;
                _WorkItemQueue.QueueWorkItem("AlternativeTool", callback, null);
            }
        }

        private void OnClose(object p_Sender, EventArgs p_Args)
        {
            if (InvokeRequired)
            {
                // Marshalled so that closing the form always runs on the UI thread.
                EventHandler handler = OnClose;
                Invoke(handler, new object[] {p_Sender, p_Args});
            }
            else
            {
                ((CFrmPopUp)ParentForm).CloseAndSignal(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in the shown code, so this check normally skips.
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
        /// Hooks Resize so the buttons are laid out again whenever the panel's size changes. The
        /// fixed 90 by 408 size is the starting layout.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            Margin = new Padding(0);
            Name = "CToolPopup";
            Size = new Size(90, 408);
            Resize += OnResize;
            ResumeLayout(false);
        }
    }
}
