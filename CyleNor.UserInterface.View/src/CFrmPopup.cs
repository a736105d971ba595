/*
 * A borderless window, hidden from the taskbar, that hosts one CPnlPopUp and takes on its size.
 * When a parent popup form is given, the window is centred on it. Closing always goes through
 * CloseAndSignal, which detaches the panel's terminator and hands this form and the result to the
 * main form's ClosePopup. The Shown event is forwarded to the panel's OnShown, and Resize snaps
 * the form back to the panel's size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.View
{
  /// <summary>
  /// Creates a popup window on a parent form.
  /// </summary>
  public class CFrmPopUp : Form, IFrmPopup
  {
    #region fields

    /// <summary>
    /// The hosted panel is read by the Shown, Resize and close handlers; the close handler needs it
    /// to be non-null.
    /// </summary>
    private CPnlPopUp _PopUpPanel;
    /// <summary>
    /// The main form is the one that actually closes the popup and receives the result; the
    /// parameterless constructor leaves it null.
    /// </summary>
    private CFrmMain _MainForm;

    #endregion

    #region properties

    /// <summary>
    /// The Custom Panel of this PopUp form.
    /// </summary>
    public UserControl PopUpPanel
    {
      get { return _PopUpPanel; }
    }

    /// <summary>
    /// The Owner of this PopUp form (either the main form or a ParentPopupForm).
    /// </summary>
    public Form ParentPopupForm
    {
      // This returns Owner, which the constructor sets from p_ParentPopupForm and which may be
      // null.
      get { return Owner; }
    }

    #endregion

    #region constructors
    /// <summary>
    /// Create a new, blank popup with nothing on it.
    /// </summary>
    public CFrmPopUp() :
      this(null, null, null)
    {
    }

    /// <summary>
    /// Create a new popup window on a parent form.
    /// </summary>
    /// <param name="p_PopUpPanel">The user control on the popup window.</param>
    /// <param name="p_MainForm">The main form window.</param>
    /// <param name="p_ParentPopupForm">The parent popup form</param>
    public CFrmPopUp(CPnlPopUp p_PopUpPanel, CFrmMain p_MainForm, Form p_ParentPopupForm)
    {
      // The designer setup runs first and hooks the Shown and Resize handlers; its 292×266 client
      // size is replaced below when a panel is given.
      InitializeComponent();

      // The panel must be stored before Size is set, because setting Size raises Resize, whose
      // handler reads _PopUpPanel.
      _PopUpPanel = p_PopUpPanel;
      _MainForm = p_MainForm;

      Owner = p_ParentPopupForm;

      if (_PopUpPanel != null)
      {
        // Add popup panel to the form
        Controls.Add(_PopUpPanel);
        // set size of the popup form to the panel size
        Size = _PopUpPanel.Size;
      }
      // Centring only happens when there is a parent. For example, a parent at Top 100 with Height
      // 600 and a popup of Height 400 gives Top 200. A popup larger than its parent gets a
      // negative offset and overhangs it.
      if (p_ParentPopupForm != null)
      {
        StartPosition = FormStartPosition.Manual;
        // set top left corner (new popup is centered on parent popup )
        Top = p_ParentPopupForm.Top + (p_ParentPopupForm.Height - Height) / 2;
        Left = p_ParentPopupForm.Left + (p_ParentPopupForm.Width - Width) / 2;
      }
    }
    #endregion

    #region public methods

    /// <summary>
    /// Asks the parent form to close and send the return value to the signaling panel.
    /// </summary>
    /// <param name="p_Result">The result to be returned by the panel.</param>
    public void CloseAndSignal(CMessageResult p_Result)
    {
      // The panel's terminator is detached first, and only then does the main form close this
      // popup and deliver p_Result.
      _PopUpPanel.DetachTerminator();
      _MainForm.ClosePopup(this, p_Result);
    }

    /// <summary>
    /// Event that is triggered after the form has been shown.
    /// </summary>
    /// <param name="sender">Object that sent the event.</param>
    /// <param name="e">Event args.</param>
    private void OnShown(object sender, EventArgs e)
    {
      // The panel's OnShown runs after the form appears; in these files only the calculator popup
      // does anything with it.
      if (_PopUpPanel != null)
        _PopUpPanel.OnShown();
    }

    /// <summary>
    /// Form resize event resets the form size to the size of the popup panel.
    /// </summary>
    /// <param name="sender">Object that sent the event.</param>
    /// <param name="e">Event args.</param>
    private void CFrmPopUp_Resize(object sender, EventArgs e)
    {
      // Any resize is reverted, so the form always stays exactly the size of its panel.
      if (_PopUpPanel != null)
        Size = _PopUpPanel.Size;
    }

    #endregion

    #region private methods

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Only the designer container is disposed here; the base Form disposes the controls it
      // holds.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer

    /// <summary>
    /// Container of the designer components.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Initialize the Form and its components.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // CFrmPopUp
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(292, 266);
      this.ControlBox = false;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CFrmPopUp";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "FrmPopUp";
      this.Shown += new System.EventHandler(OnShown);
      this.Resize += new System.EventHandler(CFrmPopUp_Resize);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
