/*
 * Provides a popup numeric keypad whose on-screen keys feed characters into a masked text box
 * through SendKeys, so taps and physical keys follow the same path through OnKeyDown, OnKeyPress
 * and HandleChar. An optional validator supplies the mask, checks and rewrites the text and caret
 * on every keystroke, decides how the sign key behaves, and checks the final value. OK or Enter
 * runs that final check: a failure swaps the keypad for an error panel, and a pass sets the cancel
 * flag and invokes the caller's callback. The caller then reads IsValid and UserInput.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
   /// <summary>
   /// Only the sign key and the initial-value setter branch on the validator's concrete type (time,
   /// distance, positive number, license); the rest of the control uses it only through its
   /// interface.
   /// </summary>
   public class CPnlDataKeyboard : UserControl
   {
      private const string _AM = "AM";
      private const string _PM = "PM";
      private const char _Backspace = (char)8;
      private readonly EventHandler _Callback;
      private readonly string _DecimalSeparator;
      private readonly CultureInfo _FormatProvider;
      private readonly IValidator _Validator;
      private bool _Canceled;
      /// <summary>
      /// Set by SetUserInput(string) when the starting text has an AM or PM marker; it lets the
      /// sign key append a marker once the text no longer holds one.
      /// </summary>
      private bool _IsAMorPM;
      #region Controls
      private IContainer components;
      private Label _LblDescription;
      private MaskedTextBox _TxtUserInput;
      private CRoundedButton _BtnDecimal;
      private CRoundedButton _BtnSign;
      private CRoundedButton _Btn0;
      private CRoundedButton _Btn3;
      private CRoundedButton _Btn2;
      private CRoundedButton _Btn1;
      private CRoundedButton _Btn6;
      private CRoundedButton _Btn5;
      private CRoundedButton _Btn4;
      private CRoundedButton _Btn9;
      private CRoundedButton _Btn8;
      private CRoundedButton _Btn7;
      private CRoundedButton _BtnClear;
      private Panel _PnlKeyboard;
      private CPnlInputNotValid _PnlInputNotValid;
      private CPnlPopupButtonBar _BtnBar;
      private CRoundedButton _BtnFraction;
      private CRoundedButton _BtnIn;
      private CRoundedButton _BtnFt;
      #endregion

      #region Properties
      public string UserInput
      {
         get{ return _TxtUserInput.Text; }
      }

      public string Description
      {
         get { return _LblDescription.Text; }
         set { _LblDescription.Text = value; }
      }

      public bool IsValid
      {
         get { return !_Canceled; }
      }
      #endregion

      public CPnlDataKeyboard() : this(null, EDecimalSeparator.Point, null) { }

      public CPnlDataKeyboard(EventHandler p_Callback, EDecimalSeparator p_DecimalSeparator, IValidator p_Validator)
      {
         InitializeComponent();

         // Any separator value other than DOT gives a comma.
         _DecimalSeparator = p_DecimalSeparator == EDecimalSeparator.Point ? "." : ",";
         // InvariantCulture is read-only, so a clone is needed before its decimal separator can be
         // replaced; the result formats initial values to match the decimal key.
         _FormatProvider = (CultureInfo)CultureInfo.InvariantCulture.Clone();
         _FormatProvider.NumberFormat.NumberDecimalSeparator = _DecimalSeparator;

         // Without a validator the mask stays unset, and OnKeyPress passes every character through
         // unchecked.
         if (p_Validator != null)
            _TxtUserInput.Mask = p_Validator.Mask;
         _Validator = p_Validator;
         _LblDescription.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
         _TxtUserInput.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
         _PnlInputNotValid.Visible = false;
         _PnlInputNotValid.ButtonClick += OnButtonWrongInputClick;
         _TxtUserInput.PromptChar = ' ';
         BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBackground);

         _BtnBar.SetButtons(new string[] { _BtnIdOk, _BtnIdCancel });
         _BtnBar.ButtonClick += OnButtonClick;

         Color lBtnsColor = CConfiguration.Instance.GetColor(CColorID.KeyboardButtonNormal);
         _Btn0.BackColor = lBtnsColor;
         _Btn1.BackColor = lBtnsColor;
         _Btn2.BackColor = lBtnsColor;
         _Btn3.BackColor = lBtnsColor;
         _Btn4.BackColor = lBtnsColor;
         _Btn5.BackColor = lBtnsColor;
         _Btn6.BackColor = lBtnsColor;
         _Btn7.BackColor = lBtnsColor;
         _Btn8.BackColor = lBtnsColor;
         _Btn9.BackColor = lBtnsColor;
         _BtnClear.BackColor = lBtnsColor;
         _BtnFt.BackColor = lBtnsColor;
         _BtnIn.BackColor = lBtnsColor;
         _BtnFraction.BackColor = lBtnsColor;

         _BtnDecimal.BackColor = lBtnsColor;
         _BtnDecimal.Text = _DecimalSeparator;
         _BtnSign.BackColor = lBtnsColor;

         // The control's own size is scaled first; the two ResizeAndRelocate calls then scale the
         // top-level children and, separately, the keypad panel's buttons, because that method
         // does not recurse.
         Size = CConfiguration.Instance.Platform.GetScaledSize(Size);
         ResizeAndRelocate(Controls);
         ResizeAndRelocate(_PnlKeyboard.Controls);

         // Imperial input shows the feet, inch and fraction keys in place of the decimal key.
         bool lIsImperialNumber = p_Validator != null && p_Validator.IsImperialNumber;
         _BtnDecimal.Visible = !lIsImperialNumber;
         _BtnFt.Visible = lIsImperialNumber;
         _BtnIn.Visible = lIsImperialNumber;
         _BtnFraction.Visible = lIsImperialNumber;

         _Callback = p_Callback;

         SelectInput();
      }

      /// <summary>
      /// Scales each control's location and size by the platform factor. The button bar is skipped
      /// because it is docked to the bottom, so its position and width follow the scaled parent.
      /// </summary>
      private void ResizeAndRelocate(Control.ControlCollection controls)
      {
         foreach (Control lControl in controls)
         {
            if (lControl is CPnlPopupButtonBar)
               continue;

            lControl.Location = CConfiguration.Instance.Platform.GetScaledLocation(lControl.Location);
            lControl.Size = CConfiguration.Instance.Platform.GetScaledSize(lControl.Size);
         }
      }

      public void SetUserInput(string p_Value)
      {
         _TxtUserInput.Text = p_Value;
         // The marker is detected only here, from the starting text, and not on later edits.
         _IsAMorPM = _TxtUserInput.Text.Contains(_AM) || _TxtUserInput.Text.Contains(_PM);
         SelectInput();
      }

      /// <summary>
      /// For a distance validator the validator builds the string. Otherwise the localized value is
      /// formatted with the chosen separator, so with COMMA a value of 2.5 displays as "2,5".
      /// </summary>
      public void SetUserInput(double p_Value, EResultValueType p_ValType)
      {
         if (_Validator is CDistanceValidator)
         {
            _TxtUserInput.Text = ((CDistanceValidator)_Validator).GetInitString(p_Value, p_ValType, CDistanceValidator.EValidatorUsage.Calculator);
         }
         else
         {
            _TxtUserInput.Text = CLocalization.Instance.GetLocalizedCalculatorValue(p_Value, p_ValType).ToString(_FormatProvider);
         }

         SelectInput();
      }

      /// <summary>
      /// Restores the keypad and button bar hidden by a failed final check. The text is left as it
      /// was so the user can correct it.
      /// </summary>
      private void OnButtonWrongInputClick(object p_Sender, EventArgs p_E)
      {
         _PnlKeyboard.Visible = true;
         _BtnBar.Visible = true;
         _PnlInputNotValid.Visible = false;
      }

      private void OnButtonClick(object p_Sender, EventArgs p_E)
      {
         // With no callback, OK and Cancel do nothing. Any button whose Name is not the OK id
         // counts as cancel.
         if (_Callback != null)
         {
            CRoundedButton lBtn = (CRoundedButton)p_Sender;
            CheckAndEndEditor(lBtn.Name != _BtnIdOk);
         }
      }
      private const string _BtnIdOk = "popups.button.ok";
      private const string _BtnIdCancel = "popups.button.cancel";

      #region keyboard clicks

      /// <summary>
      /// Moving focus back to the text box on every repaint keeps SendKeys output going to it after
      /// a keypad button is tapped.
      /// </summary>
      private void OnKeyboardPaint(object sender, PaintEventArgs e)
      {
         _TxtUserInput.Focus();
      }

      private void OnNumberKeyClick(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();
         // The first character of the button caption is sent as a real keystroke, so it passes
         // through OnKeyPress and the validator like typed input.
         SendKeys.Send(((CRoundedButton)sender).Text[0].ToString());
      }

      private void OnImperialKeyClick(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();
         string lTag = ((CRoundedButton)sender).Tag as string;
         if (!string.IsNullOrEmpty(lTag))
         {
            // The Tag character ("f", "i" or "/") is sent, not the caption, which shows ' and "
            // for feet and inches.
            SendKeys.Send(lTag[0].ToString());
         }
      }

      private void OnClearKeyClick(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();
         // The backspace key reaches OnKeyDown, which runs it through HandleChar.
         SendKeys.Send("{BACKSPACE}");
      }

      private void OnSignKeyClick(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();

         // For time input the button caption names the marker it will set next. With "10:30 AM"
         // the text becomes "10:30 PM" and the caption becomes AM. With no marker in the text, the
         // caption is appended and flipped, but only if the starting value had one.
         if (_Validator is CTimeValidator)
         {
            if (_TxtUserInput.Text.Contains(_AM))
            {
               _TxtUserInput.Text = _TxtUserInput.Text.Replace(_AM, _PM);
               _BtnSign.Text = _AM;
            }
            else if (_TxtUserInput.Text.Contains(_PM))
            {
               _TxtUserInput.Text = _TxtUserInput.Text.Replace(_PM, _AM);
               _BtnSign.Text = _PM;
            }
            else if (_IsAMorPM)
            {
               _TxtUserInput.Text += _BtnSign.Text;
               _BtnSign.Text = _BtnSign.Text == _AM ? _PM : _AM;
            }
            SelectInput();
            return;
         }

         if (_Validator is CDistanceValidator)
         {
            // The caret is kept so it stays over the same digit when the validator adds or removes
            // a leading minus. For example, a caret at 2 in "12" moves to 3 in "-12", clamped to
            // the text length, or down to 0 when a minus is removed.
            var lClickPositionKeeper = _TxtUserInput.SelectionStart;
            var lKeepLengthToPositionCursorOnCopy = _TxtUserInput.SelectionLength;
            _TxtUserInput.Text = ((CDistanceValidator) _Validator).SignKeyClicked(_TxtUserInput.Text);

            if (_TxtUserInput.Text.StartsWith("-"))
            {
               _TxtUserInput.SelectionStart = Math.Min(_TxtUserInput.Text.Length, lClickPositionKeeper + 1);
            }
            else
            {
               _TxtUserInput.SelectionStart = Math.Max(0, lClickPositionKeeper - 1);
            }

            _TxtUserInput.SelectionLength = lKeepLengthToPositionCursorOnCopy;
         }
         else if (_Validator is CPosNumberValidator ||
                 _Validator is CLicenseValidator)
         {
            // These validators accept no sign, so the key is ignored.
            return;
            
         }
         else
         {
            if (_TxtUserInput.Text.Contains("-"))
               _TxtUserInput.Text = _TxtUserInput.Text.Replace("-", string.Empty);
            else
            {
               // A lone "0" is cleared first, so toggling the sign gives "-" instead of "-0",
               // ready for the user to type digits.
               if (_TxtUserInput.Text == "0")
                  _TxtUserInput.Text = string.Empty;

               _TxtUserInput.Text = _TxtUserInput.Text.Insert(0, "-");
            }

            // Putting the caret at the end avoids the select-all state, so the next digit is
            // appended instead of replacing the value.
            _TxtUserInput.SelectionStart = _TxtUserInput.Text.Length;
         }
      }

      private void OnDecimalPointClick(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();
         SendKeys.Send(_DecimalSeparator);
      }

      #endregion

      private void CPnlDataKeyboard_Load(object sender, EventArgs e)
      {
         _TxtUserInput.Focus();

         // Sets the caption to the marker opposite to the one in the starting text: AM text gives
         // a PM caption, and PM text gives an AM caption.
         if (_Validator is CTimeValidator && _IsAMorPM)
         {
            if (_TxtUserInput.Text.Contains(_AM))
            {
               _BtnSign.Text = _PM;
            }
            else
            {
               _BtnSign.Text = _AM;
            }
         }

         SelectInput();
      }

      private void OnKeyDown(object p_Sender, KeyEventArgs p_EventArgs)
      {
         // Backspace is routed through the validator here, on KeyDown. The return value is not
         // used to suppress the key.
         if (p_EventArgs.KeyCode == Keys.Back && _Validator != null)
            HandleChar(_Backspace);
      }

      private void OnKeyPress(object p_Sender, KeyPressEventArgs p_EventArgs)
      {
         MaskedTextBox lTextBox = (MaskedTextBox)p_Sender;
         char lChar = p_EventArgs.KeyChar;

         if (lChar == '\r')
         {
            p_EventArgs.Handled = true;
            // Enter is swallowed, and the final check is queued with BeginInvoke so that it runs
            // after the current key event has finished.
            BeginInvoke(new EventHandler(CheckAndEndEditorFromInvoke));
         }
         else if (_Validator != null)
            p_EventArgs.Handled = HandleChar(lChar);
      }

      // If not valid, will cancel input, otherwise will adjust input to the correct positioning and return False to accept input.
      // True for KeyPressed event, meaning char is not valid.
      private bool HandleChar(char p_PressedChar)
      {
         string lFinalString;
         int lStartPos = _TxtUserInput.SelectionStart;
         int lLength = _TxtUserInput.SelectionLength;

         // PreValidate may rewrite the whole text and the selection. Its negated result becomes
         // KeyPress.Handled, so a false result blocks the typed character, while the rewritten
         // text and caret are still applied.
         bool lIsValidInput = !_Validator.PreValidate(p_PressedChar, _TxtUserInput.Text, ref lStartPos, ref lLength, out lFinalString);

         _TxtUserInput.Text = lFinalString;
         _TxtUserInput.SelectionStart = lStartPos;
         _TxtUserInput.SelectionLength = lLength;

         return lIsValidInput;
      }

      private void CheckAndEndEditorFromInvoke(object sender, EventArgs e)
      {
         if (_Callback != null)
            CheckAndEndEditor(false);
      }

      private void CheckAndEndEditor(bool p_CancelEdit)
      {
         // Cancel skips validation entirely. OK and Enter must pass Validate before the callback
         // fires.
         if (!p_CancelEdit && _Validator != null)
         {
            if (!_Validator.Validate(_TxtUserInput.Text))
            {
               // The error panel covers the whole control. The keypad and bar are hidden so that
               // the panel's own button is the only way back.
               _PnlInputNotValid.SetUpPnl(_Validator.GetErrorMessage());
               _PnlKeyboard.Visible = false;
               _BtnBar.Visible = false;
               _PnlInputNotValid.Visible = true;
               _PnlInputNotValid.BringToFront();

               return;
            }
            else
            {
               // The flag is set before the callback so that IsValid is already current when the
               // caller reads it inside the callback.
               _Canceled = p_CancelEdit;
               _Callback(this, null);
            }
         }
         else
         {
            _Canceled = p_CancelEdit;
            _Callback(this, null);
         }
      }

      /// <summary>
      /// Selecting the whole text means the first keystroke replaces the preset value instead of
      /// appending to it.
      /// </summary>
      private void SelectInput()
      {
         _TxtUserInput.Focus();
         _TxtUserInput.SelectionStart = 0;
         _TxtUserInput.SelectionLength = _TxtUserInput.Text.Length;
      }

      #region Dispose

      protected override void Dispose(bool disposing)
      {
         // Only the designer's component container is disposed here. Child controls are released
         // by the base class.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
      #endregion

      #region Component Designer generated code

      /// <summary>
      /// Windows-Designer unterstützte Methode. Der Inhalt der Methode darf nicht
      /// mit dem Code-Editor geändert werden.
      /// </summary>
      private void InitializeComponent()
      {
         _LblDescription = new Label();
         _TxtUserInput = new MaskedTextBox();
         _PnlKeyboard = new Panel();
         _BtnFraction = new CRoundedButton();
         _BtnIn = new CRoundedButton();
         _BtnFt = new CRoundedButton();
         _Btn8 = new CRoundedButton();
         _BtnClear = new CRoundedButton();
         _Btn7 = new CRoundedButton();
         _BtnDecimal = new CRoundedButton();
         _Btn9 = new CRoundedButton();
         _BtnSign = new CRoundedButton();
         _Btn4 = new CRoundedButton();
         _Btn0 = new CRoundedButton();
         _Btn5 = new CRoundedButton();
         _Btn3 = new CRoundedButton();
         _Btn6 = new CRoundedButton();
         _Btn2 = new CRoundedButton();
         _Btn1 = new CRoundedButton();
         _PnlInputNotValid = new CPnlInputNotValid();
         _BtnBar = new CPnlPopupButtonBar();
         _PnlKeyboard.SuspendLayout();
         SuspendLayout();
            // 
            // _LblDescription
            // 
         _LblDescription.AutoSize = true;
         _LblDescription.Font = new Font("Arial Narrow", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _LblDescription.Location = new Point(3, 0);
         _LblDescription.Name = "_LblDescription";
         _LblDescription.Size = new Size(0, 25);
         _LblDescription.TabIndex = 2;
            // 
            // _TxtUserInput
            // 
         _TxtUserInput.Font = new Font("Arial Narrow", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _TxtUserInput.Location = new Point(2, 3);
         _TxtUserInput.Name = "_TxtUserInput";
         _TxtUserInput.Size = new Size(217, 32);
         _TxtUserInput.TabIndex = 3;
         _TxtUserInput.KeyDown += OnKeyDown;
         _TxtUserInput.KeyPress += OnKeyPress;
            // 
            // _PnlKeyboard
            // 
         _PnlKeyboard.Controls.Add(_BtnFraction);
         _PnlKeyboard.Controls.Add(_BtnIn);
         _PnlKeyboard.Controls.Add(_BtnFt);
         _PnlKeyboard.Controls.Add(_Btn8);
         _PnlKeyboard.Controls.Add(_BtnClear);
         _PnlKeyboard.Controls.Add(_Btn7);
         _PnlKeyboard.Controls.Add(_BtnDecimal);
         _PnlKeyboard.Controls.Add(_Btn9);
         _PnlKeyboard.Controls.Add(_BtnSign);
         _PnlKeyboard.Controls.Add(_Btn4);
         _PnlKeyboard.Controls.Add(_Btn0);
         _PnlKeyboard.Controls.Add(_Btn5);
         _PnlKeyboard.Controls.Add(_Btn3);
         _PnlKeyboard.Controls.Add(_Btn6);
         _PnlKeyboard.Controls.Add(_Btn2);
         _PnlKeyboard.Controls.Add(_Btn1);
         _PnlKeyboard.Location = new Point(3, 39);
         _PnlKeyboard.Name = "_PnlKeyboard";
         _PnlKeyboard.Size = new Size(216, 214);
         _PnlKeyboard.TabIndex = 36;
            // 
            // _BtnFraction
            // 
         _BtnFraction.AdditionalSymbol = null;
         _BtnFraction.BackColor = Color.White;
         _BtnFraction.ButtonIndex = 0;
         _BtnFraction.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnFraction.IconImage = null;
         _BtnFraction.Location = new Point(163, 161);
         _BtnFraction.Margin = new Padding(1);
         _BtnFraction.Name = "_BtnFraction";
         _BtnFraction.RecessDepth = 0;
         _BtnFraction.Size = new Size(52, 52);
         _BtnFraction.TabIndex = 38;
         _BtnFraction.Tag = "/";
         _BtnFraction.Text = "/";
         _BtnFraction.UseVisualStyleBackColor = false;
         _BtnFraction.Click += OnImperialKeyClick;
            // 
            // _BtnIn
            // 
         _BtnIn.AdditionalSymbol = null;
         _BtnIn.BackColor = Color.White;
         _BtnIn.ButtonIndex = 0;
         _BtnIn.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnIn.IconImage = null;
         _BtnIn.Location = new Point(163, 108);
         _BtnIn.Margin = new Padding(1);
         _BtnIn.Name = "_BtnIn";
         _BtnIn.RecessDepth = 0;
         _BtnIn.Size = new Size(52, 52);
         _BtnIn.TabIndex = 37;
         _BtnIn.Tag = "i";
         _BtnIn.Text = "\"";
         _BtnIn.UseVisualStyleBackColor = false;
         _BtnIn.Click += OnImperialKeyClick;
            // 
            // _BtnFt
            // 
         _BtnFt.AdditionalSymbol = null;
         _BtnFt.BackColor = Color.White;
         _BtnFt.ButtonIndex = 0;
         _BtnFt.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnFt.IconImage = null;
         _BtnFt.Location = new Point(163, 54);
         _BtnFt.Margin = new Padding(1);
         _BtnFt.Name = "_BtnFt";
         _BtnFt.RecessDepth = 0;
         _BtnFt.Size = new Size(52, 52);
         _BtnFt.TabIndex = 36;
         _BtnFt.Tag = "f";
         _BtnFt.Text = "'";
         _BtnFt.UseVisualStyleBackColor = false;
         _BtnFt.Click += OnImperialKeyClick;
            // 
            // _Btn8
            // 
         _Btn8.AdditionalSymbol = null;
         _Btn8.BackColor = Color.White;
         _Btn8.ButtonIndex = 0;
         _Btn8.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn8.IconImage = null;
         _Btn8.Location = new Point(55, 0);
         _Btn8.Margin = new Padding(1);
         _Btn8.Name = "_Btn8";
         _Btn8.RecessDepth = 0;
         _Btn8.Size = new Size(52, 52);
         _Btn8.TabIndex = 24;
         _Btn8.Text = "8";
         _Btn8.UseVisualStyleBackColor = false;
         _Btn8.Click += OnNumberKeyClick;
            // 
            // _BtnClear
            // 
         _BtnClear.AdditionalSymbol = null;
         _BtnClear.BackColor = Color.White;
         _BtnClear.ButtonIndex = 0;
         _BtnClear.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnClear.IconImage = null;
         _BtnClear.Location = new Point(163, 0);
         _BtnClear.Margin = new Padding(1);
         _BtnClear.Name = "_BtnClear";
         _BtnClear.RecessDepth = 0;
         _BtnClear.Size = new Size(52, 52);
         _BtnClear.TabIndex = 35;
         _BtnClear.Text = "C";
         _BtnClear.UseVisualStyleBackColor = false;
         _BtnClear.Click += OnClearKeyClick;
            // 
            // _Btn7
            // 
         _Btn7.AdditionalSymbol = null;
         _Btn7.BackColor = Color.White;
         _Btn7.ButtonIndex = 0;
         _Btn7.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn7.IconImage = null;
         _Btn7.Location = new Point(1, 0);
         _Btn7.Margin = new Padding(1);
         _Btn7.Name = "_Btn7";
         _Btn7.RecessDepth = 0;
         _Btn7.Size = new Size(52, 52);
         _Btn7.TabIndex = 23;
         _Btn7.Text = "7";
         _Btn7.UseVisualStyleBackColor = false;
         _Btn7.Click += OnNumberKeyClick;
            // 
            // _BtnDecimal
            // 
         _BtnDecimal.AdditionalSymbol = null;
         _BtnDecimal.BackColor = Color.White;
         _BtnDecimal.ButtonIndex = 0;
         _BtnDecimal.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnDecimal.IconImage = null;
         _BtnDecimal.Location = new Point(109, 162);
         _BtnDecimal.Margin = new Padding(1);
         _BtnDecimal.Name = "_BtnDecimal";
         _BtnDecimal.RecessDepth = 0;
         _BtnDecimal.Size = new Size(52, 52);
         _BtnDecimal.TabIndex = 34;
         _BtnDecimal.Text = ".";
         _BtnDecimal.UseVisualStyleBackColor = false;
         _BtnDecimal.Click += OnDecimalPointClick;
            // 
            // _Btn9
            // 
         _Btn9.AdditionalSymbol = null;
         _Btn9.BackColor = Color.White;
         _Btn9.ButtonIndex = 0;
         _Btn9.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn9.IconImage = null;
         _Btn9.Location = new Point(109, 0);
         _Btn9.Margin = new Padding(1);
         _Btn9.Name = "_Btn9";
         _Btn9.RecessDepth = 0;
         _Btn9.Size = new Size(52, 52);
         _Btn9.TabIndex = 25;
         _Btn9.Text = "9";
         _Btn9.UseVisualStyleBackColor = false;
         _Btn9.Click += OnNumberKeyClick;
            // 
            // _BtnSign
            // 
         _BtnSign.AdditionalSymbol = null;
         _BtnSign.BackColor = Color.White;
         _BtnSign.ButtonIndex = 0;
         _BtnSign.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _BtnSign.IconImage = null;
         _BtnSign.Location = new Point(1, 162);
         _BtnSign.Margin = new Padding(1);
         _BtnSign.Name = "_BtnSign";
         _BtnSign.RecessDepth = 0;
         _BtnSign.Size = new Size(52, 52);
         _BtnSign.TabIndex = 33;
         _BtnSign.Text = "±";
         _BtnSign.UseVisualStyleBackColor = false;
         _BtnSign.Click += OnSignKeyClick;
            // 
            // _Btn4
            // 
         _Btn4.AdditionalSymbol = null;
         _Btn4.BackColor = Color.White;
         _Btn4.ButtonIndex = 0;
         _Btn4.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn4.IconImage = null;
         _Btn4.Location = new Point(1, 54);
         _Btn4.Margin = new Padding(1);
         _Btn4.Name = "_Btn4";
         _Btn4.RecessDepth = 0;
         _Btn4.Size = new Size(52, 52);
         _Btn4.TabIndex = 26;
         _Btn4.Text = "4";
         _Btn4.UseVisualStyleBackColor = false;
         _Btn4.Click += OnNumberKeyClick;
            // 
            // _Btn0
            // 
         _Btn0.AdditionalSymbol = null;
         _Btn0.BackColor = Color.White;
         _Btn0.ButtonIndex = 0;
         _Btn0.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn0.IconImage = null;
         _Btn0.Location = new Point(55, 162);
         _Btn0.Margin = new Padding(1);
         _Btn0.Name = "_Btn0";
         _Btn0.RecessDepth = 0;
         _Btn0.Size = new Size(52, 52);
         _Btn0.TabIndex = 32;
         _Btn0.Text = "0";
         _Btn0.UseVisualStyleBackColor = false;
         _Btn0.Click += OnNumberKeyClick;
            // 
            // _Btn5
            // 
         _Btn5.AdditionalSymbol = null;
         _Btn5.BackColor = Color.White;
         _Btn5.ButtonIndex = 0;
         _Btn5.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn5.IconImage = null;
         _Btn5.Location = new Point(55, 54);
         _Btn5.Margin = new Padding(1);
         _Btn5.Name = "_Btn5";
         _Btn5.RecessDepth = 0;
         _Btn5.Size = new Size(52, 52);
         _Btn5.TabIndex = 27;
         _Btn5.Text = "5";
         _Btn5.UseVisualStyleBackColor = false;
         _Btn5.Click += OnNumberKeyClick;
            // 
            // _Btn3
            // 
         _Btn3.AdditionalSymbol = null;
         _Btn3.BackColor = Color.White;
         _Btn3.ButtonIndex = 0;
         _Btn3.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn3.IconImage = null;
         _Btn3.Location = new Point(109, 108);
         _Btn3.Margin = new Padding(1);
         _Btn3.Name = "_Btn3";
         _Btn3.RecessDepth = 0;
         _Btn3.Size = new Size(52, 52);
         _Btn3.TabIndex = 31;
         _Btn3.Text = "3";
         _Btn3.UseVisualStyleBackColor = false;
         _Btn3.Click += OnNumberKeyClick;
            // 
            // _Btn6
            // 
         _Btn6.AdditionalSymbol = null;
         _Btn6.BackColor = Color.White;
         _Btn6.ButtonIndex = 0;
         _Btn6.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn6.IconImage = null;
         _Btn6.Location = new Point(109, 54);
         _Btn6.Margin = new Padding(1);
         _Btn6.Name = "_Btn6";
         _Btn6.RecessDepth = 0;
         _Btn6.Size = new Size(52, 52);
         _Btn6.TabIndex = 28;
         _Btn6.Text = "6";
         _Btn6.UseVisualStyleBackColor = false;
         _Btn6.Click += OnNumberKeyClick;
            // 
            // _Btn2
            // 
         _Btn2.AdditionalSymbol = null;
         _Btn2.BackColor = Color.White;
         _Btn2.ButtonIndex = 0;
         _Btn2.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn2.IconImage = null;
         _Btn2.Location = new Point(55, 108);
         _Btn2.Margin = new Padding(1);
         _Btn2.Name = "_Btn2";
         _Btn2.RecessDepth = 0;
         _Btn2.Size = new Size(52, 52);
         _Btn2.TabIndex = 30;
         _Btn2.Text = "2";
         _Btn2.UseVisualStyleBackColor = false;
         _Btn2.Click += OnNumberKeyClick;
            // 
            // _Btn1
            // 
         _Btn1.AdditionalSymbol = null;
         _Btn1.BackColor = Color.White;
         _Btn1.ButtonIndex = 0;
         _Btn1.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         _Btn1.IconImage = null;
         _Btn1.Location = new Point(1, 108);
         _Btn1.Margin = new Padding(1);
         _Btn1.Name = "_Btn1";
         _Btn1.RecessDepth = 0;
         _Btn1.Size = new Size(52, 52);
         _Btn1.TabIndex = 29;
         _Btn1.Text = "1";
         _Btn1.UseVisualStyleBackColor = false;
         _Btn1.Click += OnNumberKeyClick;
            // 
            // _PnlInputNotValid
            // 
         _PnlInputNotValid.Description = "Value not valid";
         _PnlInputNotValid.Location = new Point(0, 0);
         _PnlInputNotValid.Name = "_PnlInputNotValid";
         _PnlInputNotValid.Size = new Size(222, 316);
         _PnlInputNotValid.TabIndex = 37;
            // 
            // _BtnBar
            // 
         _BtnBar.BackColor = Color.Transparent;
         _BtnBar.Dock = DockStyle.Bottom;
         _BtnBar.Location = new Point(0, 268);
         _BtnBar.Name = "_BtnBar";
         _BtnBar.Size = new Size(222, 48);
         _BtnBar.TabIndex = 38;
            // 
            // CPnlDataKeyboard
            // 
         AutoScaleMode = AutoScaleMode.None;
         BackColor = Color.White;
         Controls.Add(_BtnBar);
         Controls.Add(_LblDescription);
         Controls.Add(_TxtUserInput);
         Controls.Add(_PnlKeyboard);
         Controls.Add(_PnlInputNotValid);
         Name = "CPnlDataKeyboard";
         Size = new Size(222, 316);
         Load += CPnlDataKeyboard_Load;
         Paint += OnKeyboardPaint;
         _PnlKeyboard.ResumeLayout(false);
         ResumeLayout(false);
         PerformLayout();

      }
      #endregion
   }
}
