/*
 * Message asking receivers to show an alternative tool set, with flags to disable main operations
 * and the headline. The tool case is fixed at construction and exposed read-only. The two flags
 * can be changed afterwards.
 */
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CShowAlternativeToolbox : CDispatcherMessage {
        private CToolCase _Tools;

        private bool _DisableMainOperations;

        private bool _DisableHeadline;

        public CToolCase Tools {
            get {
                return _Tools;
            }
        }

        public bool DisableMainOperations {
            get {
                return _DisableMainOperations;
            }
            set {
                _DisableMainOperations = value;
            }
        }

        public bool DisableHeadline {
            get {
                return _DisableHeadline;
            }
            set {
                _DisableHeadline = value;
            }
        }

        public CShowAlternativeToolbox(object p_Sender, CToolCase p_Tools, bool p_DisableMainOperations, bool p_DisableHeadline)
            : base(p_Sender) {
            _Tools = p_Tools;
            _DisableMainOperations = p_DisableMainOperations;
            _DisableHeadline = p_DisableHeadline;
        }
    }
}
