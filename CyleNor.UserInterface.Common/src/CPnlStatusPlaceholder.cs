/*
 * An empty control of the application status bar. An application that has no status to show
 * puts it in the bar to take up the width it is given.
 */
using System.Windows.Forms;

namespace CyleNor.UserInterface.Common
{
    /// <summary>
    /// Empty placeholder in the application status bar.
    /// </summary>
    public class CPnlStatusPlaceholder : UserControl
    {
    }
}
