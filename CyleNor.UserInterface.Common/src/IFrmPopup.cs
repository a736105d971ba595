/*
 * The form that hosts a popup panel. A panel closes its popup through its parent form and hands
 * over the result the sender of the popup message waits for.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Common
{
    /// <summary>
    /// A popup form.
    /// </summary>
    public interface IFrmPopup
    {
        /// <summary>
        /// Closes the popup and signals the result to the waiting sender.
        /// </summary>
        /// <param name="p_Result">The result of the popup or null.</param>
        void CloseAndSignal(CMessageResult p_Result);
    }
}
