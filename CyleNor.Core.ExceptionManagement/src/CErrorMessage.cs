/*
 * Holds one error message entry: its ide, its text, whether the message system should hide it, and
 * a popup id.
 */
namespace CyleNor.Core.ExceptionManagement
{
    public class CErrorMessage
    {
        public uint Ide;
        public string Message;

        /// <summary>
        /// Flag if this error should be hidden in the message system
        /// </summary>
        public bool IsHidden;
        
        public uint ErrorPopupId;

        /// <summary>
        /// Without a popup id, the entry gets popup id 0 and is marked hidden.
        /// </summary>
        public CErrorMessage(uint p_Ide, string p_Message)
            : this(p_Ide, p_Message, 0, true)
        {
        }

        /// <summary>
        /// With a popup id, the entry is not hidden.
        /// </summary>
        public CErrorMessage(uint p_Ide, string p_Message, uint p_ErrorPopupId)
            : this(p_Ide, p_Message, p_ErrorPopupId, false)
        {
        }

        private CErrorMessage(uint p_Ide, string p_Message, uint p_ErrorPopupId, bool p_IsHidden)
        {
            this.Ide = p_Ide;
            this.Message = p_Message;
            this.ErrorPopupId = p_ErrorPopupId;
            this.IsHidden = p_IsHidden;
        }
    }
}
