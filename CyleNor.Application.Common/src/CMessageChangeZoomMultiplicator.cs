using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message carrying a zoom factor and a ZoomAll flag; both are readonly with getters only, so
    /// they are fixed once the message is built.
    /// </summary>
    public class CMessageChangeZoomMultiplicator : CDispatcherMessage {

        private readonly double _Multiplicator;
        private readonly bool _ZoomAll;

        public double Multiplicator {
            get {
                return _Multiplicator;
            }
        }

        public bool ZoomAll {
            get {
                return _ZoomAll;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_Multiplicator">Zoom multiplicator.</param>
        public CMessageChangeZoomMultiplicator(object p_Sender, double p_Multiplicator, bool p_ZoomAll) : base(p_Sender) {

            _Multiplicator = p_Multiplicator;
            _ZoomAll = p_ZoomAll;
        }
    }
}
