/*
 * Builds a text-entry popup around an on-screen keyboard. The private constructor picks the
 * prompt, either the localized data text for a non-zero id or the literal message text when the id
 * is 0. InitPanel then places a CPnlDataTextKeyboard in CustomPanel and sizes the surrounding
 * panels and the popup to fit it. The keyboard calls OnButtonClick, which stores the typed text
 * and the keyboard's validity in Result, disposes the keyboard and asks the hosting CFrmPopUp to
 * close and pass Result on. Terminate closes with a null result instead. Every public constructor
 * funnels into the private one.
 */
using System;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
  /// <summary>
  /// This message box popup shows an Text Data message and a okay button.
  /// </summary>
  public class CPnlPopupTextData : CPnlPopUp
  {
    #region constructors

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_DataID">The message text resource Id.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    public CPnlPopupTextData(string p_Caption, uint p_DataID, string p_DefaultValue) :
      this(p_Caption, p_DataID, null, string.Empty, string.Empty, p_DefaultValue, null)
    {
    }

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_DataID">The message text resource Id.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    /// <param name="p_Validator">Validator object, to be notified whenever the input string changes.</param>
    public CPnlPopupTextData(string p_Caption, uint p_DataID, string p_DefaultValue, IValidator p_Validator) :
      this(p_Caption, p_DataID, null, string.Empty, string.Empty, p_DefaultValue, p_Validator)
    {
    }

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_DataID">The message text resource Id.</param>
    /// <param name="p_Substitutions">Array of string substitutions for message</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    /// <param name="p_Validator">Validator object, to be notified whenever the input string changes.</param>
    public CPnlPopupTextData(string p_Caption, uint p_DataID, string[] p_Substitutions, string p_DefaultValue,
                             IValidator p_Validator) :
      this(p_Caption, p_DataID, p_Substitutions, string.Empty, string.Empty, p_DefaultValue, p_Validator)
    {
    }

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_MessageText">The simple message text; leave empty to use p_DataId.</param>
    /// <param name="p_Description">The simple description text.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    public CPnlPopupTextData(string p_Caption, string p_MessageText, string p_Description, string p_DefaultValue) :
      this(p_Caption, 0, null, p_MessageText, p_Description, p_DefaultValue, null)
    {
    }

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_MessageText">The simple message text; leave empty to use p_DataId.</param>
    /// <param name="p_Description">The simple description text.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    /// <param name="p_Validator">Validator object, to be notified whenever the input string changes.</param>
    public CPnlPopupTextData(string p_Caption, string p_MessageText, string p_Description,
                             string p_DefaultValue, IValidator p_Validator) :
      this(p_Caption, 0, null, p_MessageText, p_Description, p_DefaultValue, p_Validator)
    {
    }

    /// <summary>
    /// Private constructor that calls base constructor and initializes panel content.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_DataID">The message text resource Id.</param>
    /// <param name="p_Substitutions">Array of string substitutions for message</param>
    /// <param name="p_MessageText">The simple message text; leave empty to use p_DataId.</param>
    /// <param name="p_Description">The simple description text.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    /// <param name="p_validator">Validator object, to be notified whenever the input string changes.</param>
    private CPnlPopupTextData(string p_Caption, uint p_DataID, string[] p_Substitutions, string p_MessageText, string p_Description,
                              string p_DefaultValue, IValidator p_validator) :
      base(p_Caption, null)
    {
      // Zero is the id that the string-based constructors pass, so it chooses their p_MessageText
      // over a resource lookup.
      if (p_DataID != 0)
      {
        // The id-only constructors pass null for p_Substitutions; only the array constructor
        // supplies a real substitution list.
        InitPanel(CLocalization.Instance.GetLocalizedDataText(p_DataID, p_Substitutions), p_DefaultValue, p_validator);
      }
      else
      {
        // With id 0 the literal message text becomes the prompt shown above the keyboard.
        InitPanel(p_MessageText, p_DefaultValue, p_validator);
      }
      // The symbol image is set after InitPanel has sized the panel; it is the same picture the
      // calculator popup uses.
      ImgPopUpSymbol = CImageLoader.Load("./images/popup/data.png");
    }
    #endregion

    #region public methods

    /// <summary>
    /// Closes the panel and its parent form.
    /// </summary>
    /// <param name="p_Sender">Event-raising object.</param>
    /// <param name="p_Args">Arguments of event.</param>
    protected override void Terminate(object p_Sender, EventArgs p_Args)
    {
      (ParentForm as CFrmPopUp).CloseAndSignal(null);
    }

    /// <summary>
    /// Initializes the subpanel with an alphanumeric input.
    /// </summary>
    /// <param name="p_Description">Text shown above the alphanumeric input.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    /// <param name="p_Validator">Validator object, to be notified whenever the input string changes.</param>
    private void InitPanel(string p_Description, string p_DefaultValue, IValidator p_Validator)
    {
      // The extra pixels added to both width and height stay 0 when no configuration instance
      // exists, so the popup is then sized to its content plus margins only.
      int delta = 0;

      if (CConfiguration.Instance != null)
      {
        delta = CConfiguration.Instance.Platform.PanelOffset;
      }

      // OnButtonClick is the keyboard's confirm callback, and the validator goes with it; the
      // IsValid flag read later comes from this panel.
      CPnlDataTextKeyboard panel = new CPnlDataTextKeyboard(OnButtonClick, p_Validator);
      // The default text is set before the keyboard is added, so it already shows when the popup
      // appears.
      panel.UserInput = p_DefaultValue;
      Caption = p_Description;
      CustomPanel.Controls.Add(panel);
      // The table width is the first column's width, truncated from float, plus CustomPanel's
      // width as read after the keyboard was added. For example, a column of 80 and a panel of 600
      // give 680.
      Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
      // Adding CustomPanel.Top keeps the band above the custom panel, so the table reaches the
      // panel's bottom edge.
      Table.Height = CustomPanel.Height + CustomPanel.Top;
      RightPanel.Width = CustomPanel.Width;
      RightPanel.Height = CustomPanel.Height + CustomPanel.Top;
      // Each size here is derived from the one set just before it, so this order has to be kept:
      // table, right panel, client panel, popup.
      ClientPanel.Width = Table.Width;
      ClientPanel.Height = Table.Height;
      // Margins and the platform offset are added on top of the client panel. For example, client
      // 680×400, margins of 3 on each side and delta 10 give Width 696 and Height 416.
      Height = ClientPanel.Height + Margin.Top + Margin.Bottom + delta;
      Width = ClientPanel.Width + Margin.Left + Margin.Right + delta;
    }

    /// <summary>
    /// Notifies all listeners about the click on the OK button an closes the dialog.
    /// </summary>
    /// <param name="p_Sender">Event-raising object.</param>
    /// <param name="p_E">Arguments of event.</param>
    private void OnButtonClick(object p_Sender, EventArgs p_E)
    {
      // The callback may come from something other than the keyboard. Then panel is null and
      // Result keeps its previous value, yet the popup still closes. The close call goes through
      // Parent, so this panel must sit directly on a CFrmPopUp, which is where CFrmPopUp's
      // constructor adds it.
      CPnlDataTextKeyboard panel = p_Sender as CPnlDataTextKeyboard;
      // Notify all listeners after release
      if (panel != null)
      {
        // The result carries both the text and the validity flag, and the dialog closes either
        // way, so the receiver has to check IsValid itself.
        Result = new CMessageResultData(panel.UserInput, panel.IsValid);
        // The keyboard is disposed here, before the form is asked to close.
        panel.Dispose();
      }
      (Parent as CFrmPopUp).CloseAndSignal(Result);
    }
    #endregion
  }
}
