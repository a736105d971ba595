/*
 * Builds a numeric-entry popup around a calculator panel. Only the caption-and-value constructor
 * is public. Its private target localizes the caption and hands it to InitPanel, which creates a
 * CPnlCalculator using the user's decimal separator, presets the value and sizes the popup around
 * it. The form's shown notification reaches the calculator through OnShown. Confirming goes
 * through OnButtonClick, which builds a CMessageResultData from the sender, while Terminate closes
 * with a null result.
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
  public class CPnlPopupCalculator : CPnlPopUp
  {
    #region fields

    /// <summary>
    /// The calculator is kept as a field so that OnShown can reach it after construction; it is
    /// null until InitPanel runs.
    /// </summary>
    private CPnlCalculator _PnlCalculator = null;

    #endregion

    #region constructors

    /// <summary>
    /// Create a popup message box with numeric input, a localized caption text and an OK button.
    /// </summary>
    /// <param name="p_Caption">Caption resource Id or the message text itself.</param>
    /// <param name="p_DefaultValue">Initial value shown in the input.</param>
    public CPnlPopupCalculator(string p_Caption, double p_DefaultValue) :
      this(p_Caption, string.Empty, string.Empty, p_DefaultValue)
    {
    }

    /// <summary>
    /// Create a popup message box with an alphanumeric input, a localized message text and an OK button.
    /// </summary>
    /// <param name="p_Caption">The message text resource Id.</param>
    /// <param name="p_MessageText">The simple message text.</param>
    /// <param name="p_Description">The simple description text.</param>
    /// <param name="p_DefaultValue">Initial value shown in the alphanumeric input.</param>
    private CPnlPopupCalculator(string p_Caption, string p_MessageText, string p_Description, double p_DefaultValue)
      : base(p_Caption, null)
    {
      // p_Caption goes both to the base constructor and, once localized, into Caption via
      // InitPanel.
      InitPanel(CLocalization.Instance.GetLocalizedText(p_Caption), p_DefaultValue);
      ImgPopUpSymbol = CImageLoader.Load("./images/popup/data.png");
    }

    #endregion

    #region public methods
    /// <summary>
    /// This passes the form's shown event on to the calculator; the null check covers the field not
    /// yet having been created.
    /// </summary>
    public override void OnShown()
    {
      if (_PnlCalculator != null)
      {
        _PnlCalculator.OnShown();
      }
    }

    /// <summary>
    /// Closes the alerter panel.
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
    private void InitPanel(string p_Description, double p_DefaultValue)
    {

      // This offset stays 0 when there is no configuration instance.
      int delta = 0;

      if (CConfiguration.Instance != null)
      {
        delta = CConfiguration.Instance.Platform.PanelOffset;
      }

      // Unlike the offset above, this reads CConfiguration.Instance without a null check, so
      // configuration must exist when the popup is built.
      _PnlCalculator = new CPnlCalculator(CConfiguration.Instance.UserSettings.DecimalSeparator, OnButtonClick);

      _PnlCalculator.UserInput = p_DefaultValue;
      // disable checking
      _PnlCalculator.InputStatus = false;

      // The localized caption becomes Caption here.
      Caption = p_Description;

      CustomPanel.Controls.Add(_PnlCalculator);
      // The sizing chain is the same as in the text popup: the table is the first column plus
      // CustomPanel, and the popup is the client panel plus margins and delta, each step built on
      // the previous one.
      Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
      Table.Height = CustomPanel.Height + CustomPanel.Top;
      RightPanel.Width = CustomPanel.Width;
      RightPanel.Height = CustomPanel.Height + CustomPanel.Top;
      ClientPanel.Width = Table.Width;
      ClientPanel.Height = Table.Height;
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
      // A result is built only when the sender is a CPnlDataKeyboard. For any other sender Result
      // is left as it was, and the popup closes all the same.
      CPnlDataKeyboard panel = p_Sender as CPnlDataKeyboard;
      // Notify all listeners after input check
      if (panel != null)
      {
        Result = new CMessageResultData(panel.UserInput, panel.IsValid);
      }
      (Parent as CFrmPopUp).CloseAndSignal(Result);
    }

    #endregion
  }
}
