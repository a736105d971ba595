/*
 * Stands between the console and a cross-thread text box: everything written to it still goes to
 * the console writer that was current when it was created, and is then appended to the text box.
 * The simulator installs it with Console.SetOut so its console output shows in its window.
 */
using System;
using System.IO;
using System.Text;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Text writer that copies console output into a text box.
    /// </summary>
    public class CTextBoxWriter : TextWriter
    {
        /// <summary>
        /// The console writer that was current at construction; output still goes there.
        /// </summary>
        private readonly TextWriter _ConsoleWriter;
        private readonly CCrossThreadTextBox _TextBox;

        /// <summary>
        /// Creates a writer that copies all output into the given text box.
        /// </summary>
        /// <param name="p_TextBox">The text box that receives the output.</param>
        public CTextBoxWriter(CCrossThreadTextBox p_TextBox)
        {
            _ConsoleWriter = Console.Out;
            _TextBox = p_TextBox;
        }

        public override Encoding Encoding
        {
            get { return _ConsoleWriter.Encoding; }
        }

        public override void Write(char p_Value)
        {
            _ConsoleWriter.Write(p_Value);
            _TextBox.CrossThreadAppend(p_Value.ToString());
        }

        public override void Write(string p_Value)
        {
            _ConsoleWriter.Write(p_Value);
            _TextBox.CrossThreadAppend(p_Value);
        }
    }
}
