// This interface contains the public methods for the user status animation. 
// The method "blink" is public for blinking.
#region IStatusControl

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// A single-method contract: callers pass a flag to Blink, and each implementing control
    /// decides how to show that blink state.
    /// </summary>
    public interface IStatusControl
    {
        /// <summary>
        /// Public method, callable by other usercontrols.
        /// </summary>
        /// <param name="p_StateBlinkOn"></param>
        void Blink(bool p_StateBlinkOn);
    }
}
#endregion
