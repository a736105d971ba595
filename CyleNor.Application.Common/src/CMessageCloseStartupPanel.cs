using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// event which is send before a new application is opened.
    /// including count of startup panels that will be skipped.
    /// </summary>
    public class CMessageCloseStartupPanel : CDispatcherMessage {

        private readonly int _PanelsToSkip;

        public int PanelsToSkip {
            get {
                return _PanelsToSkip;
            }
        }

        public CMessageCloseStartupPanel(object p_Sender, int p_PanelsToSkip) : base(p_Sender) {

            _PanelsToSkip = p_PanelsToSkip;
        }
    }
}
