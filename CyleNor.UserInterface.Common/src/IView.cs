/*
 * A view of the user interface: the main form, the main panel and every application view. Each
 * view creates and owns the controller behind it; children find that controller through their
 * parent view (GetController). The main panel activates, deactivates and passes dispatcher
 * messages to the views through this interface.
 */
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Common
{
    /// <summary>
    /// A view with a controller behind it.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Creates the controller of this view.
        /// </summary>
        void CreateController();

        /// <summary>
        /// Gets the controller of this view; callers cast it to the controller they know.
        /// </summary>
        /// <returns>The controller of this view.</returns>
        IViewController GetController();

        /// <summary>
        /// Handles a message of the dispatcher.
        /// </summary>
        /// <param name="p_Message">The message to handle.</param>
        /// <returns>The result of the message or null.</returns>
        CMessageResult OnMessage(CDispatcherMessage p_Message);

        /// <summary>
        /// Activates the view and shows it.
        /// </summary>
        /// <param name="p_MeasurementApplicationChanged">true, if the measurement application has changed</param>
        void ActivateView(bool p_MeasurementApplicationChanged);

        /// <summary>
        /// Deactivates the view; it is invisible afterwards.
        /// </summary>
        void DeactivateView();
    }
}
