/*
 * Message signalling a measurement file change, with a readonly KeepApplication flag fixed at
 * construction.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageMeasurementFileChanged : CDispatcherMessage {

        private readonly bool _KeepApplication;

        public bool KeepApplication {
            get {
                return _KeepApplication;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageMeasurementFileChanged(object p_Sender, bool p_KeepApplication)
            : base(p_Sender) {

            _KeepApplication = p_KeepApplication;
        }
    }
}
