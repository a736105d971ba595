/*
 * Pairs a folder explorer with a column of five buttons so the user can pick a stored reference
 * point. The explorer's CurrentFolder holds the current item and its index: Previous and Next move
 * it, and each move or ItemChanged event recomputes which buttons are enabled. OK runs the
 * TargetSP callback on a pool thread while a progress popup is shown, or raises Accept when no
 * callback is set. Preview loads the current point's image on a pool thread and shows it in a
 * photo viewer popup. Setup that needs configuration runs only when CConfiguration.Instance
 * exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.UserInterface.Controls
{
  public partial class CPnlSecurePointSelector : UserControl
  {
    #region Constants
    /// <summary>
    /// Folder passed to CImageLoader.Load together with the securepoint0 to securepoint4 file names
    /// in OnLoad.
    /// </summary>
    private const string _IconPath = @"./images/popup/special";
    #endregion

    #region Events

    /// <summary>
    /// This event is raised when pressing cancel.
    /// </summary>
    public event EventHandler Cancel;

    /// <summary>
    /// This event is raised when pressing OK.
    /// </summary>
    public event EventHandler Accept;

    #endregion

    #region Attributes

    /// <summary>
    /// When set, OK takes the callback path instead of raising Accept.
    /// </summary>
    private CPopupSecurePointSelector.LocateSecurePointCallback _TargetSP;

    #endregion

    #region Properties

    public CPopupSecurePointSelector.LocateSecurePointCallback TargetSP
    {
      get { return _TargetSP; }
      set { _TargetSP = value; }
    }

    /// <summary>
    /// Gets or sets the displayed folder.
    /// </summary>
    public CObservedFolderItem CurrentFolder {
      // Keeps no state of its own and reads and writes the explorer's folder directly.
      get { return _PnlFolderExplorer.CurrentFolder; }
      set { _PnlFolderExplorer.CurrentFolder = value; }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CPnlSecurePointSelector"/> class.
    /// </summary>
    public CPnlSecurePointSelector()
    {
      InitializeComponent();

      // Configuration is not available in design mode
      if(CConfiguration.Instance != null)
      {
        _PnlFolderExplorer.ActiveItemBackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Active);
        _PnlFolderExplorer.BackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Background);
        // Subscribed only when configuration exists, so in design mode the buttons do not follow
        // the explorer's selection.
        _PnlFolderExplorer.ItemChanged += OnItemChanged;
        Size = CConfiguration.Instance.Platform.GetScaledSize(Size);
      }
    }

    private void OnItemChanged(object p_Sender, EventArgs p_EventArgs)
    {
      // Update buttons to current item status
      UpdateButtons();
    }

    #region overrides/handlers

    /// <summary>
    /// Handles the OK button click event.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnOk(object p_Sender, EventArgs p_EventArgs)
    {
      // The callback takes precedence, so Accept is never raised while TargetSP is set.
      if(_TargetSP != null)
      {
        ThreadPool.QueueUserWorkItem(ExecuteTargetSP,
          new object[] { _PnlFolderExplorer.CurrentFolder.CurrentItem, ParentForm });
      }
      else
      {
        if(Accept != null)
          Accept(p_Sender, p_EventArgs);
      }
    }

    /// <summary>
    /// Ok in "Select" mode. Executes the _TargetSP callback in the background
    /// </summary>
    /// <param name="p_State">Current item and parent form, read on the UI thread.</param>
    private void ExecuteTargetSP(object p_State)
    {
      object[] state = (object[])p_State;
      // The popup is sent without waiting, so this thread goes on to run the callback while the
      // infinite progress is shown, then marks the progress complete and only then waits for the
      // popup's result.
      CObservedProgress progress = new CObservedProgress(EProgressType.Busy);
      CPopupProgress popup = new CPopupProgress(this, (Form)state[1], String.Empty, String.Empty,progress);
      SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popup);
      // The callback runs only when the current item is a CItemSecurePoint.
      CItemSecurePoint targetPoint = state[0] as CItemSecurePoint;
      if(targetPoint != null)
        _TargetSP(targetPoint.SecurePointId);

      progress.NotifyCompleted();

      syncResult.Synchronize();
    }

    /// <summary>
    /// Handles the Cancel button click event.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnCancel(object p_Sender, EventArgs p_EventArgs)
    {
      if(Cancel != null)
        Cancel(p_Sender, p_EventArgs);
    }

    private void OnPrevious(object p_Sender, EventArgs p_EventArgs)
    {
      // Buttons are refreshed after every move, because the index limits decide whether Previous
      // and Next stay enabled.
      _PnlFolderExplorer.CurrentFolder.MovePrevItem();

      UpdateButtons();
    }

    private void OnNext(object p_Sender, EventArgs p_EventArgs)
    {
      _PnlFolderExplorer.CurrentFolder.MoveNextItem();

      UpdateButtons();
    }

    private void OnPreview(object p_Sender, EventArgs p_EventArgs)
    {
      ThreadPool.QueueUserWorkItem(ShowSPSnapshot,
        new object[] { _PnlFolderExplorer.CurrentFolder.CurrentItem, ParentForm });
    }

    private void ShowSPSnapshot(object p_State)
    {
      object[] state = (object[])p_State;
      CItemSecurePoint targetPoint = state[0] as CItemSecurePoint;
      if(targetPoint == null)
        return;
      // The using block disposes the bitmap only after Synchronize returns, which is after the
      // viewer popup has finished with it.
      using(Bitmap spImage = targetPoint.GetImage())
      {
        CPopupFotoViewer popupFotoViewer = new CPopupFotoViewer(this, (Form)state[1], targetPoint.SecurePointId, spImage);
        SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupFotoViewer);
        result.Synchronize();
      }
    }

    /// <summary>
    /// OnLoad all subcontrol is already loaded.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnLoad(object p_Sender, EventArgs p_EventArgs)
    {
      // Configuration is not available in design mode
      if(CConfiguration.Instance != null)
      {
        //Image loading moved to OnLoad to prevent flickering in designer
        _BtnCancel.IconImage = CImageLoader.Load(_IconPath, "securepoint0.png");
        // Icons are numbered in the buttons' top-to-bottom order: cancel 0, show 1, previous 2,
        // next 3, ok 4.
        _BtnShow.IconImage = CImageLoader.Load(_IconPath, "securepoint1.png");
        _BtnPrev.IconImage = CImageLoader.Load(_IconPath, "securepoint2.png");
        _BtnNext.IconImage = CImageLoader.Load(_IconPath, "securepoint3.png");
        _BtnOk.IconImage = CImageLoader.Load(_IconPath, "securepoint4.png");

        // Captions set by the designer are cleared so only the icons show.
        _BtnCancel.Text = String.Empty;
        _BtnShow.Text = String.Empty;
        _BtnPrev.Text = String.Empty;
        _BtnNext.Text = String.Empty;
        _BtnOk.Text = String.Empty;

        // Disable buttons that doesn't make sense until some item is selected
        UpdateButtons();
      }
    }

    #endregion

    void UpdateButtons()
    {
      // Show and OK need a current item, and Show also needs a previewable item type.
      _BtnShow.Enabled = _PnlFolderExplorer.CurrentFolder.CurrentItem != null && isPreviewAvailable(_PnlFolderExplorer.CurrentFolder.CurrentItem);
      // With 3 items, index 0 disables Previous and enables Next (0 < 2), and index 2 enables
      // Previous and disables Next.
      _BtnPrev.Enabled = _PnlFolderExplorer.CurrentFolder.CurrentItemIndex > 0;
      // With an empty folder Count-1 is -1, so Next stays disabled.
      _BtnNext.Enabled = _PnlFolderExplorer.CurrentFolder.CurrentItemIndex < _PnlFolderExplorer.CurrentFolder.Items.Count-1;
      _BtnOk.Enabled = _PnlFolderExplorer.CurrentFolder.CurrentItem != null;
    }

    bool isPreviewAvailable(CItemBase p_Item)
    {
      // Only secure points and snapshots count as previewable.
      return p_Item is CItemSecurePoint || p_Item is CItemSnapshot;
    }
  }
}
