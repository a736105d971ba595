/*
 * Implements a four-function calculator as a touch and keyboard control whose display text box
 * holds the current entry, and every operation reads its operand from that text. Operator clicks
 * store the left operand and a pending operation name, and a later operator or equals runs
 * Calculate to fold in the new entry, strictly left to right. Repeat and percent fields let equals
 * reapply the last operation or finish a percentage. Key presses on any child go through
 * OnKeyPress to the same click handlers, and OnEnter keeps focus on the equals button. A NaN or
 * infinite result locks every handler except clear-all, and the memory value is static, so all
 * instances share it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlCalculator : System.Windows.Forms.UserControl
    {
        #region Constantes

        /// <summary>
        /// Identifier of the only button placed in the bar; OnButtonClick compares a sender's Name
        /// against it to decide whether closing counts as a cancel.
        /// </summary>
        private const string _BtnIdCancel = "popups.button.close";

        #endregion

        #region VariablesMembres

        /// <summary>
        /// True while the user is typing a number, so digits append to the display; false after a
        /// result or memory action, so the next digit replaces the display and an operator takes
        /// the shown value as a fresh left operand. It starts true, so the first digits append to
        /// the empty display.
        /// </summary>
        private bool _InputStatus = true;
        /// <summary>
        /// Left operand and running result; Calculate writes every result here before showing it.
        /// </summary>
        private double _valHolder1 = 0;
        /// <summary>
        /// Right operand of the pending operation; Calculate(true) keeps its previous value when
        /// nothing new was typed, which is what lets repeated equals reuse it.
        /// </summary>
        private double _valHolder2 = 0;
        /// <summary>
        /// Left operand saved by the percent step and restored by the Percent case before the
        /// original operation is applied.
        /// </summary>
        private double _valHolder3 = 0;

        /// <summary>
        /// Name of the pending operation (Add, Subtract, Multiply, Divide or Percent), empty when
        /// none; equals clears it after each result.
        /// </summary>
        private string _calcFunc = string.Empty;
        /// <summary>
        /// Operation that was pending when percent was pressed; the Percent case of Calculate
        /// restores it.
        /// </summary>
        private string _calcFunc2 = string.Empty;
        /// <summary>
        /// Last operation applied by equals, reused when equals is pressed again with nothing
        /// pending; any digit or a memory read clears it, which ends the repetition.
        /// </summary>
        private string _calcFunc3 = string.Empty;
        /// <summary>
        /// Scratch value for the one-operand functions, reciprocal and square root.
        /// </summary>
        private double _tmpValue = 0;

        /// <summary>
        /// Set when zero is pressed as the first key of a new number, so equals parses that
        /// displayed 0 as the right operand instead of keeping the old one; only clear-all resets
        /// it.
        /// </summary>
        private bool _inputZeroStatus = false;
        /// <summary>
        /// Set by cCmdPercent_Click only for the duration of its Calculate call, switching
        /// Calculate to the percentage formula.
        /// </summary>
        private bool _percent = false;

        /// <summary>
        /// Set by OnButtonClick to record whether the panel was closed as a cancel.
        /// </summary>
        private bool _Cancelled = false;
        /// <summary>
        /// Invoked by OnButtonClick when the panel is closed; when null, closing notifies nobody.
        /// </summary>
        private EventHandler _Callback = null;

        /// <summary>
        /// Error lock set when a result is NaN or infinite; while set, every handler except
        /// clear-all does nothing, so the message in the display is never parsed.
        /// </summary>
        private bool _StateOperationNotValid = false;

        /// <summary>
        /// Separator string, "." or ",", used when typing and as the text of the decimal button.
        /// </summary>
        private string _DecimalSeparator;

        /// <summary>
        /// Invariant culture clone whose only change is the decimal separator, used for every parse
        /// and format so display text and doubles convert both ways.
        /// </summary>
        private CultureInfo _FormatProvider;

        // Mémoire de la calculatrice.
        private static double _Memory = 0;

        #endregion

        #region Accesseurs

        /// <summary>
        /// Value in the display as a double; the getter returns 0 when the text does not parse,
        /// which covers an empty display and the invalid-operation message.
        /// </summary>
        public double UserInput
        {
            get
            {
                double tmpVal = 0;

                if (double.TryParse(_TxtUserInput.Text, NumberStyles.Float, _FormatProvider, out tmpVal))
                    return tmpVal;
                return 0;
            }
            set
            {
                // Writing the value leaves the pending operation and the typing state as they are.
                _TxtUserInput.Text = value.ToString(_FormatProvider);
            }
        }

        public string Description
        {
            get
            {
                return _LblDescription.Text;
            }
            set
            {
                _LblDescription.Text = value;
            }
        }

        /// <summary>
        /// Exposes the typing flag; setting it true makes the next digit append to whatever the
        /// display holds.
        /// </summary>
        public bool InputStatus
        {
            get
            {
                return _InputStatus;
            }
            set
            {
                _InputStatus = value;
            }
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// Defaults to a point separator and no callback.
        /// </summary>
        public CPnlCalculator()
            : this(EDecimalSeparator.Point, null)
        {

        }

        public CPnlCalculator(EDecimalSeparator p_DecimalSeparator, EventHandler p_Callback)
        {
            this.InitializeComponent();

            // Any value other than Point selects a comma; for example, Comma makes 2.5 display as
            // 2,5.
            _DecimalSeparator = (p_DecimalSeparator == EDecimalSeparator.Point) ? "." : ",";

            // The invariant culture is read-only, so it has to be cloned before its separator can
            // be changed.
            _FormatProvider = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            _FormatProvider.NumberFormat.NumberDecimalSeparator = _DecimalSeparator;

            // Couleur de fond.
            this.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBackground);

            // Couleur des boutons digits.
            Color roundedButtonBackColor = CConfiguration.Instance.GetColor(CColorID.KeyboardButtonNormal);

            // Dimensionnement des boutons.
            this.Size = CConfiguration.Instance.Platform.GetScaledSize(this.Size);

            // The bar is scaled separately and pinned to the bottom of the already scaled panel,
            // which is why the loop below skips its location and size.
            _BtnBar.Height = CConfiguration.Instance.Platform.GetScaledDimension(_BtnBar.Height);
            _BtnBar.Top = this.Height - _BtnBar.Height;

            // Ajuste toutes les tailles (des contrôles et leur police) en fonction du ratio de l'écran.
            foreach (Control ctl in this.Controls)
            {
                // Position et taille du contrôle.
                if (!(ctl is CPnlPopupButtonBar))
                {
                    // Every other control keeps its designer layout in proportion to the scaled
                    // panel size.
                    ctl.Location = CConfiguration.Instance.Platform.GetScaledLocation(ctl.Location);
                    ctl.Size = CConfiguration.Instance.Platform.GetScaledSize(ctl.Size);
                }

                // Police du contrôle.
                CRoundedButton btn = ctl as CRoundedButton;
                if (btn != null)
                {
                    // Memory keys get the small font, equals and add the big font, and every other
                    // key, operators included, the digit font, replacing the fonts set in the
                    // designer.
                    if (btn == cCmdMemClear || btn == cCmdMemRead || btn == cCmdMemMinus || btn == cCmdMemPlus)
                    {
                        btn.Font = CConfiguration.Instance.SystemSettings.CalculatorButtonSmallFont;
                    }
                    else if (btn == cCmdEqual || btn == cCmdAdd)
                    {
                        btn.Font = CConfiguration.Instance.SystemSettings.CalculatorButtonBigFont;
                    }
                    else
                    {
                        btn.Font = CConfiguration.Instance.SystemSettings.CalculatorButtonDigitFont;
                    }

                    // Couleur des boutons
                    btn.BackColor = roundedButtonBackColor;
                }
            }

            // Keeps the button label equal to the separator, since the decimal handler appends
            // this label to the display.
            cCmdDecimal.Text = _DecimalSeparator;

            // Police des textes.
            _LblDescription.Font = CConfiguration.Instance.SystemSettings.CalculatorFont;
            _TxtUserInput.Font = CConfiguration.Instance.SystemSettings.CalculatorFont;
            _MemState.Font = CConfiguration.Instance.SystemSettings.CalculatorFont;

            // Boutons.
            _BtnBar.SetButtons(new string[] { _BtnIdCancel });
            // Close-bar clicks go to OnButtonClick, the same path Escape takes.
            _BtnBar.ButtonClick += this.OnButtonClick;

            // Callback.
            _Callback = p_Callback;

            // Force l'affichage de l'utilisation de la mémoire.
            this.UpdateMemoryState();

            // Selection du texte user input.
            _TxtUserInput.SelectionStart = 0;
            _TxtUserInput.SelectionLength = _TxtUserInput.Text.Length;
        }

        #endregion

        #region Evènements

        /// <summary>
        /// Moves focus to the equals button so keyboard input reaches OnKeyPress from the start.
        /// </summary>
        public void OnShown()
        {
            this.OnEnter(null, null);
        }

        /// <summary>
        /// Runs only when a callback exists. A sender that is not a CRoundedButton, such as the
        /// panel itself when Escape is pressed, counts as cancelled, and so does a button named
        /// after the close identifier.
        /// </summary>
        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            if (_Callback != null)
            {
                CRoundedButton btn = p_Sender as CRoundedButton;
                _Cancelled = (btn == null || btn.Name == _BtnIdCancel);

                _Callback(this, p_E);
            }
        }

        /// <summary>
        /// Applies the pending operation to _valHolder1 and the right operand, shows the result and
        /// ends typing; when fromEqual is false, the right operand is always read from the display.
        /// </summary>
        private void Calculate(bool fromEqual)
        {
            if (!fromEqual)
            {
                _valHolder2 = double.Parse(_TxtUserInput.Text, _FormatProvider);
            }
            else  // called from cCmdEqual_Click
            {
                // Parses the display only when something new is there: the user is typing, no
                // right operand has been set yet, or a zero was just entered. Otherwise the
                // previous right operand is kept; for example, 2 + 3 = shows 5, and a second =
                // gives 5 + 3 = 8.
                if (_InputStatus ||
                    ((_valHolder2 == 0 && !_inputZeroStatus) ||
                     ((_TxtUserInput.Text == "0" || _TxtUserInput.Text == "-0") && _inputZeroStatus)))
                {
                    _valHolder2 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                }

                // With no pending operation, equals reuses the last one from _calcFunc3; otherwise
                // the current one is remembered for the next repeated equals.
                if (_calcFunc == string.Empty)
                {
                    _calcFunc = _calcFunc3;
                }
                else
                {
                    _calcFunc3 = _calcFunc;
                }
            }

            // Percent of the left operand: 200 with a pending Add and 10 typed gives 200 * 0.01 *
            // 10 = 20, while 200 is kept in _valHolder3.
            if (_percent)
            {
                _valHolder3 = _valHolder1;
                _valHolder1 = _valHolder1 * 0.01 * _valHolder2;
            }
            else
            {
                switch (_calcFunc)
                {
                    case "Add":
                        _valHolder1 = _valHolder1 + _valHolder2;
                        break;
                    case "Subtract":
                        _valHolder1 = _valHolder1 - _valHolder2;
                        break;
                    case "Divide":
                        _valHolder1 = _valHolder1 / _valHolder2;
                        break;
                    case "Multiply":
                        _valHolder1 = _valHolder1 * _valHolder2;
                        break;
                    // Completes a percentage on equals. The saved left operand and the operation
                    // from before the percent are restored, and the recursive call applies that
                    // operation to the displayed percentage, so 200 + 10 % = ends with 200 + 20 =
                    // 220.
                    case "Percent":
                        _calcFunc = _calcFunc2;
                        _valHolder1 = _valHolder3;
                        this.Calculate(false);
                        break;
                    // No pending operation: the entry itself becomes the result.
                    default:
                        _valHolder1 = _valHolder2;
                        break;
                }
            }

            // Division by zero gives an infinity and 0/0 gives NaN; both show the localized
            // message and set the lock instead of showing a number.
            if (!double.IsNaN(_valHolder1) && !double.IsInfinity(_valHolder1))
            {
                _TxtUserInput.Text = _valHolder1.ToString(_FormatProvider);
            }
            else
            {
                _TxtUserInput.Text = CLocalization.Instance.GetLocalizedText("calculator.invalidoperation");
                _StateOperationNotValid = true;
            }

            // Ends typing so the next digit starts a new number instead of extending the result.
            _InputStatus = false;
        }

        /// <summary>
        /// All digit keys follow this pattern: append while typing; otherwise replace the display,
        /// start typing and clear the repeat operation so a later equals no longer repeats.
        /// </summary>
        private void cCmd9_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd9.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd9.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd8_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd8.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd8.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd7_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd7.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd7.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd6_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd6.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd6.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd5_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd5.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd5.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd4_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd4.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd4.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd3_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd3.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd3.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd2_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd2.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd2.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        private void cCmd1_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    _TxtUserInput.Text = _TxtUserInput.Text + cCmd1.Text;
                }
                else
                {
                    _TxtUserInput.Text = cCmd1.Text;
                    _InputStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        /// <summary>
        /// Zero differs from the other digits. While typing, it appends only to a non-empty
        /// display. After a result it shows 0 without starting typing, so further zeros keep
        /// replacing it and no leading zeros pile up, and the zero flag lets equals still use it as
        /// the operand.
        /// </summary>
        private void cCmd0_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_InputStatus)
                {
                    if (_TxtUserInput.Text.Length >= 1)
                    {
                        _TxtUserInput.Text = _TxtUserInput.Text + cCmd0.Text;
                    }
                }
                else
                {
                    _TxtUserInput.Text = cCmd0.Text;
                    _inputZeroStatus = true;
                    _calcFunc3 = string.Empty;
                }
            }
        }

        /// <summary>
        /// All operator keys follow this pattern. An empty display counts as 0. With no pending
        /// operation, or right after a result, the display becomes the left operand, so pressing a
        /// second operator just replaces the first. Otherwise the pending operation is evaluated
        /// first, so 2 + 3 * shows 5 and then waits to multiply.
        /// </summary>
        private void cCmdDivide_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length == 0)
                {
                    _TxtUserInput.Text = "0";
                }

                if (_calcFunc == string.Empty || !_InputStatus)
                {
                    _valHolder1 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _InputStatus = false;
                }
                else
                {
                    this.Calculate(false);
                }
                _calcFunc = "Divide";
            }
        }

        private void cCmdMultiply_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length == 0)
                {
                    _TxtUserInput.Text = "0";
                }

                if (_calcFunc == string.Empty || !_InputStatus)
                {
                    _valHolder1 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _InputStatus = false;
                }
                else
                {
                    this.Calculate(false);
                }
                _calcFunc = "Multiply";
            }
        }

        private void cCmdSubtract_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length == 0)
                {
                    _TxtUserInput.Text = "0";
                }

                if (_calcFunc == string.Empty || !_InputStatus)
                {
                    _valHolder1 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _InputStatus = false;
                }
                else
                {
                    this.Calculate(false);
                }
                _calcFunc = "Subtract";
            }
        }

        private void cCmdAdd_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length == 0)
                {
                    _TxtUserInput.Text = "0";
                }

                if (_calcFunc == string.Empty || !_InputStatus)
                {
                    _valHolder1 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _InputStatus = false;
                }
                else
                {
                    this.Calculate(false);
                }
                _calcFunc = "Add";
            }
        }

        /// <summary>
        /// Ignored on an empty display; clearing the pending operation afterwards is what routes a
        /// repeated equals through _calcFunc3.
        /// </summary>
        private void cCmdEqual_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0)
                {
                    this.Calculate(true);
                    _calcFunc = string.Empty;
                }
            }
        }

        /// <summary>
        /// Zero or an empty display is left unsigned. While typing, the negated value is also
        /// stored, as the right operand when an operation is pending and as the left otherwise.
        /// After a result only the text changes, and the next operator reads the value from there.
        /// </summary>
        private void cCmdSign_ButtonClick(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0 && double.Parse(_TxtUserInput.Text, _FormatProvider) != 0)
                {
                    if (_InputStatus)
                    {
                        if (_TxtUserInput.Text.Length > 0)
                        {
                            if (_calcFunc != string.Empty)
                            {
                                _valHolder2 = -1 * double.Parse(_TxtUserInput.Text, _FormatProvider);
                            }
                            else
                            {
                                _valHolder1 = -1 * double.Parse(_TxtUserInput.Text, _FormatProvider);
                            }

                            if (_TxtUserInput.Text.StartsWith("-"))
                            {
                                _TxtUserInput.Text = _TxtUserInput.Text.Remove(0, 1);
                            }
                            else
                            {
                                _TxtUserInput.Text = _TxtUserInput.Text.Insert(0, "-");
                            }
                        }
                    }
                    else
                    {
                        if (_TxtUserInput.Text.StartsWith("-"))
                        {
                            _TxtUserInput.Text = _TxtUserInput.Text.Remove(0, 1);
                        }
                        else
                        {
                            _TxtUserInput.Text = _TxtUserInput.Text.Insert(0, "-");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reciprocal of the display, shown as a result: 4 gives 0.25, while 0 gives an infinity
        /// and sets the error lock.
        /// </summary>
        private void cCmdInverse_ButtonClick(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0)
                {
                    _tmpValue = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _tmpValue = 1 / _tmpValue;
                    if (!double.IsNaN(_tmpValue) && !double.IsInfinity(_tmpValue))
                    {
                        _TxtUserInput.Text = _tmpValue.ToString(_FormatProvider);
                    }
                    else
                    {
                        _TxtUserInput.Text = CLocalization.Instance.GetLocalizedText("calculator.invalidoperation");
                        _StateOperationNotValid = true;
                    }
                    _InputStatus = false;
                }
            }
        }

        /// <summary>
        /// Square root of the display; a negative entry gives NaN, so -4 shows the
        /// invalid-operation message and locks the calculator.
        /// </summary>
        private void cCmdSqrt_ButtonClick(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0)
                {
                    _tmpValue = double.Parse(_TxtUserInput.Text, _FormatProvider);
                    _tmpValue = Math.Sqrt(_tmpValue);
                    if (!double.IsNaN(_tmpValue) && !double.IsInfinity(_tmpValue))
                    {
                        _TxtUserInput.Text = _tmpValue.ToString(_FormatProvider);
                    }
                    else
                    {
                        _TxtUserInput.Text = CLocalization.Instance.GetLocalizedText("calculator.invalidoperation");
                        _StateOperationNotValid = true;
                    }
                    _InputStatus = false;
                }
            }
        }

        /// <summary>
        /// Shared KeyPress handler of the panel and every child, mapping characters onto the click
        /// handlers so keyboard and touch input go through the same state changes.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case '1':
                    this.cCmd1_Click(this, null);
                    break;
                case '2':
                    this.cCmd2_Click(this, null);
                    break;
                case '3':
                    this.cCmd3_Click(this, null);
                    break;
                case '4':
                    this.cCmd4_Click(this, null);
                    break;
                case '5':
                    this.cCmd5_Click(this, null);
                    break;
                case '6':
                    this.cCmd6_Click(this, null);
                    break;
                case '7':
                    this.cCmd7_Click(this, null);
                    break;
                case '8':
                    this.cCmd8_Click(this, null);
                    break;
                case '9':
                    this.cCmd9_Click(this, null);
                    break;
                case '0':
                    this.cCmd0_Click(this, null);
                    break;

                case '/':
                    this.cCmdDivide_Click(this, null);
                    break;
                case '*':
                    this.cCmdMultiply_Click(this, null);
                    break;
                case '+':
                    this.cCmdAdd_Click(this, null);
                    break;
                case '-':
                    this.cCmdSubtract_Click(this, null);
                    break;

                case '\r':
                case '=':
                    this.cCmdEqual_Click(this, null);
                    break;
                case '.':
                // Both separators are accepted from the keyboard; the handler always inserts the
                // configured one.
                case ',':
                    this.cCmdDecimal_ButtonClick(this, null);
                    break;
                // Backspace clears everything rather than deleting one character.
                case '\b':
                    this.cCmdClearAll_ButtonClick(this, null);
                    break;

                // Escape passes the panel itself as sender, which OnButtonClick treats as a
                // cancel.
                case (char)Keys.Escape:
                    this.OnButtonClick(this, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The memory keys act on the static _Memory, which every panel shares and which keeps its
        /// value between openings; each one ends typing so the next digit starts a new number.
        /// </summary>
        private void cCmdMemClear_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                // Mise à zéro de la mémoire.
                _Memory = 0;
                this.UpdateMemoryState();

                _InputStatus = false;
            }
        }

        private void cCmdMemRead_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                // Lecture de la mémoire.
                _TxtUserInput.Text = _Memory.ToString(_FormatProvider);
                _valHolder2 = _Memory;
                this.UpdateMemoryState();

                _InputStatus = false;
                // Stops a following equals from repeating the last operation.
                _calcFunc3 = string.Empty;
            }
        }

        private void cCmdMemPlus_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                // An empty display leaves the memory unchanged but still refreshes the indicator.
                if (_TxtUserInput.Text.Length != 0)
                {
                    // Ajoute le montant saisi à la mémoire.
                    _Memory += double.Parse(_TxtUserInput.Text, _FormatProvider);
                }
                this.UpdateMemoryState();

                _InputStatus = false;
            }
        }

        private void cCmdMemMinus_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0)
                {
                    // Soustrait le montant saisi à la mémoire.
                    _Memory -= double.Parse(_TxtUserInput.Text, _FormatProvider);
                }
                this.UpdateMemoryState();

                _InputStatus = false;
            }
        }

        /// <summary>
        /// Shows M in the small box whenever the shared memory is non-zero, including a value left
        /// by another panel.
        /// </summary>
        private void UpdateMemoryState()
        {
            if (_Memory != 0)
            {
                _MemState.Text = "M";
            }
            else
            {
                _MemState.Text = string.Empty;
            }
        }

        /// <summary>
        /// The only handler that runs under the error lock, and the only way to leave it; memory is
        /// not touched.
        /// </summary>
        private void cCmdClearAll_ButtonClick(object sender, EventArgs e)
        {
            _TxtUserInput.Text = "0";
            _valHolder1 = 0;
            _valHolder2 = 0;
            _valHolder3 = 0;
            _calcFunc = string.Empty;
            _calcFunc2 = string.Empty;
            _calcFunc3 = string.Empty;
            _InputStatus = false;
            _inputZeroStatus = false;
            _StateOperationNotValid = false;
        }

        private void cCmdDecimal_ButtonClick(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                // While typing, or on a plain 0 or -0, the separator is appended once; a display
                // that already holds one, or an empty display, is left alone. After any other
                // result, the display restarts as 0 followed by the separator, so a shown result
                // of 12 becomes 0. with a point separator.
                if (_InputStatus || (_TxtUserInput.Text == "0" || _TxtUserInput.Text == "-0"))
                {
                    if (_TxtUserInput.Text.Contains(_DecimalSeparator) == false && _TxtUserInput.Text.Length != 0)
                    {
                        _TxtUserInput.Text = _TxtUserInput.Text + cCmdDecimal.Text;
                        _InputStatus = true;
                    }
                }
                else
                {
                    _TxtUserInput.Text = "0" + _DecimalSeparator;
                    _InputStatus = true;
                }
            }
        }

        private void cCmdPercent_Click(object sender, EventArgs e)
        {
            if (!_StateOperationNotValid)
            {
                if (_TxtUserInput.Text.Length != 0)
                {
                    // With nothing pending, the display becomes the left operand and is cleared
                    // for the next entry. Otherwise the percentage of the left operand is computed
                    // and shown. Either way the pending operation moves to _calcFunc2 and Percent
                    // takes its place, for equals to finish.
                    if (_calcFunc == string.Empty)
                    {
                        _valHolder1 = double.Parse(_TxtUserInput.Text, _FormatProvider);
                        _TxtUserInput.Text = string.Empty;
                    }
                    else
                    {
                        _percent = true;
                        this.Calculate(false);
                        _percent = false;
                    }
                    if (_calcFunc != "Percent")
                    {
                        _calcFunc2 = _calcFunc;
                    }
                    _calcFunc = "Percent";
                }
            }
        }

        /// <summary>
        /// Every control passes focus on to the equals button, so key presses keep arriving through
        /// its KeyPress handler; the sender check skips refocusing the button that just received
        /// focus.
        /// </summary>
        private void OnEnter(object sender, EventArgs e)
        {
            if (sender != cCmdEqual)
                cCmdEqual.Focus();
        }

        #endregion
    }
}
