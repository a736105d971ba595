/*
 * Quit message carrying two readonly flags, PowerOff and Force, both fixed at construction; it has
 * no default constructor, so every sender must choose both flags.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CQuitSkywalkerMessage : CDispatcherMessage {

        private readonly bool _PowerOff;
        private readonly bool _Force;

        public bool PowerOff {
            get {
                return _PowerOff;
            }
        }

        public bool Force {
            get {
                return _Force;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_PowerOff"></param>
        /// <param name="p_Force"></param>
        public CQuitSkywalkerMessage(object p_Sender, bool p_PowerOff, bool p_Force)
            : base(p_Sender) {

            _PowerOff = p_PowerOff;
            _Force = p_Force;
        }
    }
}
