/*
 * Lets any thread append text to a text box. A call made off the UI thread is queued to the UI
 * thread with BeginInvoke and comes back into the same method, which then appends directly. The
 * caller does not wait, so the text may appear after the call has already returned.
 */
using System.Windows.Forms;
using CyleNor.UserInterface.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    #region CCrossThreadTextBox

    /// <summary>
    /// A text box whith cross-thread access.
    /// </summary>
    public class CCrossThreadTextBox : TextBox
    {
        /// <summary>
        /// Text value setting over delegate.
        /// </summary>
        /// <param name="p_Text">New text value.</param>
        private delegate void CrossThreadDelegate(string p_Text);

        #region public methods

        /// <summary>
        /// Append text value over cross-thread access.
        /// </summary>
        /// <param name="p_Text">New text value.</param>
        public void CrossThreadAppend(string p_Text)
        {
            // InvokeRequired is true only on a thread other than the one that created the handle;
            // the UI thread takes the direct branch.
            if (InvokeRequired)
            {
                CrossThreadDelegate d = new CrossThreadDelegate(CrossThreadAppend);
                // BeginInvoke queues the call and returns at once, so a background sender is never
                // blocked by the UI.
                this.BeginInvoke(d, new object[] { p_Text });
            }
            else
            {
                this.AppendText(p_Text);
            }
        }

        #endregion
    } 

    #endregion 
}
