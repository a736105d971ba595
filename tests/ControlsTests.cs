/*
 * Drives the program's WinForms controls by simulated button presses via Press from TestSupport,
 * which takes a control and the names of its buttons. The calculator tests cover left-to-right
 * evaluation, percentages, the decimal separator, memory recall, and the division-by-zero lock.
 * The keyboard test covers how values are shown, how invalid input is refused, and how cancel
 * works. Each control is placed on a form that is shown before any key is pressed. The writer test
 * swaps Console.Out and restores it in a finally block, because Console.Out is shared by the whole
 * process.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Controls;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The program's controls (CyleNor.UserInterface.Controls): the calculator, the numeric data keyboard and the
    /// simulator's console-to-text-box writer. WinForms: run under xvfb-run.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ControlsTests : CTestEnvironment
    {
        // the texts are read from ./popups
        public ControlsTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.InBin)
        {
        }

        [Fact]
        public void CalculatorFoldsLeftToRightFinishesPercentagesAndShowsTheUsersSeparator()
        {
            using (Form form = new Form())
            {
                // EDecimalSeparator.Comma makes the display use ',' as the separator.
                CPnlCalculator calculator = new CPnlCalculator(EDecimalSeparator.Comma, null);
                form.Controls.Add(calculator);
                // Showing the form creates the window handles of the control and its buttons
                // before they are clicked.
                form.Show();
                // Find searches all children and takes the first match; the display's Text is what
                // the user sees, while UserInput is the numeric value.
                Control display = calculator.Controls.Find("_TxtUserInput", true)[0];

                // 2 + 3 * 4 = is worked strictly from left to right: (2 + 3) * 4
                Press(calculator, "cCmd2", "cCmdAdd", "cCmd3", "cCmdMultiply", "cCmd4", "cCmdEqual");
                // The trace is 2 + 3 = 5, then 5 * 4 = 20, rather than 2 + 12 = 14 under usual
                // operator precedence.
                Assert.Equal(20.0, calculator.UserInput);

                // 200 + 10 % = adds ten percent of 200
                Press(calculator, "cCmdClearAll", "cCmd2", "cCmd0", "cCmd0", "cCmdAdd", "cCmd1", "cCmd0", "cCmdPercent", "cCmdEqual");
                // Percent turns 10 into 10% of 200 = 20, and equals gives 200 + 20 = 220.
                Assert.Equal(220.0, calculator.UserInput);

                // 2,5 * 3 = 7,5 with the comma the user chose; 1/x of 4 is 0,25
                Press(calculator, "cCmdClearAll", "cCmd2", "cCmdDecimal", "cCmd5", "cCmdMultiply", "cCmd3", "cCmdEqual");
                // 2.5 * 3 = 7.5, shown as "7,5".
                Assert.Equal("7,5", display.Text);
                Press(calculator, "cCmdClearAll", "cCmd4", "cCmdInverse");
                // Inverse works on the current entry at once, without equals: 1 / 4 = 0.25.
                Assert.Equal("0,25", display.Text);

                // a division by zero locks every key but clear-all
                Press(calculator, "cCmdClearAll", "cCmd5", "cCmdDivide", "cCmd0", "cCmdEqual", "cCmd7");
                // The 7 pressed after the error changed nothing, so the display still shows the
                // localized error text.
                Assert.Equal(CLocalization.Instance.GetLocalizedText("calculator.invalidoperation"), display.Text);
                Press(calculator, "cCmdClearAll", "cCmd7");
                // Clear-all lifts the lock, and the next digit is taken as a new entry.
                Assert.Equal(7.0, calculator.UserInput);
            }
        }

        [Fact]
        public void CalculatorEqualsUsesTheValueRecalledFromMemory()
        {
            using (Form form = new Form())
            {
                CPnlCalculator calculator = new CPnlCalculator(EDecimalSeparator.Point, null);
                form.Controls.Add(calculator);
                form.Show();
                try
                {
                    // memory 7; after 2 + 3 = 5, "+ MR =" adds the recalled 7, not the earlier 3
                    Press(calculator, "cCmd7", "cCmdMemPlus", "cCmd2", "cCmdAdd", "cCmd3", "cCmdEqual",
                          "cCmdAdd", "cCmdMemRead", "cCmdEqual");
                    // Memory holds 7, then 2 + 3 = 5; "+ MR" brings in 7, and equals gives 5 + 7 =
                    // 12.
                    Assert.Equal(12.0, calculator.UserInput);
                }
                finally
                {
                    // the memory is shared by every calculator
                    Press(calculator, "cCmdMemClear");
                }
            }
        }

        [Fact]
        public void CalculatorSurvivesPercentPressedTwice()
        {
            using (Form form = new Form())
            {
                CPnlCalculator calculator = new CPnlCalculator(EDecimalSeparator.Point, null);
                form.Controls.Add(calculator);
                form.Show();

                // 200 + 10 % % = ends with a number, and the calculator goes on working
                Press(calculator, "cCmd2", "cCmd0", "cCmd0", "cCmdAdd", "cCmd1", "cCmd0", "cCmdPercent", "cCmdPercent", "cCmdEqual");
                Control display = calculator.Controls.Find("_TxtUserInput", true)[0];
                // Only the absence of the error text is checked; no particular result is asserted.
                Assert.NotEqual(CLocalization.Instance.GetLocalizedText("calculator.invalidoperation"), display.Text);
                Press(calculator, "cCmdClearAll", "cCmd2", "cCmdAdd", "cCmd3", "cCmdEqual");
                // A fresh 2 + 3 = 5 shows the calculator was left in a usable state.
                Assert.Equal(5.0, calculator.UserInput);
            }
        }

        [Fact]
        public void DataKeyboardShowsTheValueWithTheUsersSeparatorAndAcceptsOnlyValidInput()
        {
            // The global user settings are set to the same separator and unit that the keyboard is
            // given.
            CConfiguration.Instance.UserSettings.DecimalSeparator = EDecimalSeparator.Comma;
            CConfiguration.Instance.UserSettings.UnitDistance = EUnitDistance.Meter;
            int calls = 0;

            using (Form form = new Form())
            {
                // The callback only counts how often it runs, and the validator uses the same
                // comma separator.
                CPnlDataKeyboard keyboard = new CPnlDataKeyboard((s, e) => calls++, EDecimalSeparator.Comma,
                                                                 new CPosNumberValidator(EDecimalSeparator.Comma));
                form.Controls.Add(keyboard);
                form.Show();

                // 1.25 m is shown as "1,25"; OK accepts it
                keyboard.SetUserInput(1.25, EResultValueType.eDistance);
                // A distance of 1.25 m appears in UserInput as the text "1,25".
                Assert.Equal("1,25", keyboard.UserInput);
                Press(keyboard, "popups.button.ok");
                Assert.Equal(1, calls);
                Assert.True(keyboard.IsValid);

                // a negative number is refused: the callback does not run, a message shows instead
                keyboard.SetUserInput("-3");
                // OK on "-3" fails validation, so the count stays at 1.
                Press(keyboard, "popups.button.ok");
                Assert.Equal(1, calls);
                // The refusal is shown through the _PnlInputNotValid panel becoming visible.
                Assert.True(keyboard.Controls.Find("_PnlInputNotValid", true)[0].Visible);

                // back from the message, cancel ends the input without a value
                Press(keyboard, "_BtnOk", "popups.button.cancel");
                // Cancel also runs the callback, raising the count to 2, but leaves IsValid false.
                Assert.Equal(2, calls);
                Assert.False(keyboard.IsValid);
            }
        }

        [Fact]
        public void TextBoxWriterCopiesConsoleOutputIntoTheBoxAndStillToTheConsole()
        {
            // Saved so the finally block can restore the process-wide Console.Out.
            TextWriter originalOut = Console.Out;
            StringWriter console = new StringWriter();
            try
            {
                // The StringWriter is installed before the CTextBoxWriter is created, so it is the
                // console output that the writer is expected to pass text on to.
                Console.SetOut(console);
                using (CCrossThreadTextBox box = new CCrossThreadTextBox { Multiline = true })
                {
                    Console.SetOut(new CTextBoxWriter(box));

                    Console.Write("sensor connected");
                    Console.Write(';');
                    // Writes through the string, char and int overloads must all arrive without
                    // separators or line breaks.
                    Console.Write(42);

                    Assert.Equal("sensor connected;42", box.Text);
                    // The same text reaching the StringWriter shows the writer forwards output as
                    // well as filling the box.
                    Assert.Equal("sensor connected;42", console.ToString());
                }
            }
            finally
            {
                Console.SetOut(originalOut);
            }
        }
    }
}
