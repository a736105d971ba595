/*
 * Shows a help picture with a single OK button. The picture is either loaded DPI-aware by file
 * name from the assistant folder, or found by assistant id together with a localized caption.
 * InitPanel wraps the picture in a CPnlPopupContent and sizes the popup around it. The OK button,
 * a click on ClientPanel and Terminate all lead to OnClose, which closes the hosting CFrmPopUp
 * with the current Result.
 */
using System;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
  /// <summary>
  /// This message box popup shows an assistant image and a okay button.
  /// </summary>
  public class CPnlPopupAssistant : CPnlPopUp
  {
    #region fields

    /// <summary>
    /// This is the folder searched by the file-name constructor.
    /// </summary>
    private const string ImagePath = "./images/popup/assistant";
    /// <summary>
    /// The picture must be assigned before InitPanel runs, because InitPanel hands it to the
    /// content panel.
    /// </summary>
    private readonly Image _ImgAssistant;

    #endregion

    #region constructors

    /// <summary>
    /// Create a popup message box with an assistant screenshot and an OK button.
    /// </summary>
    public CPnlPopupAssistant()
      : this(string.Empty, string.Empty)
    {
    }

    /// <summary>
    /// Create an assistant popup message box with an assistant screenshot and an OK button.
    /// </summary>
    /// <param name="p_Caption">The caption text.</param>
    /// <param name="p_ImageFileName">The image file of the message text image.</param>
    public CPnlPopupAssistant(string p_Caption, string p_ImageFileName)
      : base(p_Caption, null)
    {
      // The image is loaded before InitPanel, which needs it.
      _ImgAssistant = CImageLoader.LoadDpiAware(ImagePath, p_ImageFileName);
      InitPanel();
    }

    /// <summary>
    /// Create an assistant popup message box with an assistant screenshot and an OK button.
    /// </summary>
    public CPnlPopupAssistant(uint p_AssistantId)
      : base(string.Empty, null)
    {
      // The base received an empty caption, so the localized assistant text is set directly.
      Caption = CLocalization.Instance.GetLocalizedAssistantText(p_AssistantId);
      _ImgAssistant = CLocalization.Instance.GetAssistantImage(p_AssistantId);
      InitPanel();
    }
    #endregion

    #region public methods

    /// <summary>
    /// Closes the alerter panel.
    /// </summary>
    /// <param name="p_Sender">Event-raising object.</param>
    /// <param name="p_E">Arguments of event.</param>
    public void OnClose(object p_Sender, EventArgs p_E)
    {
      (Parent as CFrmPopUp).CloseAndSignal(Result);
    }

    /// <summary>
    /// Closes the alerter panel.
    /// </summary>
    /// <param name="p_Sender">Event-raising object.</param>
    /// <param name="p_Args">Arguments of event.</param>
    protected override void Terminate(object p_Sender, EventArgs p_Args)
    {
      // Unlike the other popups, termination here returns the current Result instead of null.
      OnClose(p_Sender, p_Args);
    }

    /// <summary>
    /// Initializes the subpanel with an assistant screenshot and an OK button.
    /// </summary>
    private void InitPanel()
    {
      // This is the popup's symbol, separate from the assistant picture shown in the content.
      ImgPopUpSymbol = CImageLoader.Load("./images/popup/assistant.png");

      int delta = 0;

      if (CConfiguration.Instance != null)
      {
        delta = CConfiguration.Instance.Platform.PanelOffset;
      }

      // There is only one button, so any button press closes the popup through OnClose.
      string[] buttons = { "popups.button.ok" };
      // The content panel gets no text, only the picture, and OnClose as its button handler.
      CPnlPopupContent panel = new CPnlPopupContent(string.Empty, _ImgAssistant, buttons, OnClose);
      CustomPanel.Controls.Add(panel);

      // The sizing follows the same chain as the other popups: table, right panel, client panel,
      // then the popup with margins and delta.
      Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
      Table.Height = CustomPanel.Height + CustomPanel.Top;
      RightPanel.Width = CustomPanel.Width;
      RightPanel.Height = CustomPanel.Height + CustomPanel.Top;
      ClientPanel.Width = Table.Width;
      ClientPanel.Height = Table.Height;
      Height = ClientPanel.Height + Margin.Top + Margin.Bottom + delta;
      Width = ClientPanel.Width + Margin.Left + Margin.Right + delta;

      // A tap anywhere on the client panel also closes the popup.
      ClientPanel.Click += OnClose;
    }
    #endregion
  }
}
