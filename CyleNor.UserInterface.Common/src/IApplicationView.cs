/*
 * The view of an application (DISTO, VIEWFINDER, PROJECTMANAGER, TOOLKIT, ...) shown in the
 * application box of the main panel. Besides the view members it hands the main panel the
 * controls to show in the application status bar.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyleNor.UserInterface.Common
{
    /// <summary>
    /// A view of an application.
    /// </summary>
    public interface IApplicationView : IView
    {
        /// <summary>
        /// Gets the controls of the application status bar.
        /// </summary>
        /// <returns>The status controls, or null if the application shows none.</returns>
        List<UserControl> GetAppStatusControls();
    }
}
