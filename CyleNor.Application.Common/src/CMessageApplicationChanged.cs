/*
 * Dispatcher message announcing a switch to another application: it carries the new application's
 * id and a flag for whether the measurement application changed, both settable after construction.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageApplicationChanged : CDispatcherMessage {

        private bool _MeasurementApplicationChanged;

        private string _NewApplicationId;

        public string NewApplicationId {
            get {
                return _NewApplicationId;
            }
            set {
                _NewApplicationId = value;
            }
        }

        public bool MeasurementApplicationChanged {
            get {
                return _MeasurementApplicationChanged;
            }
            set {
                _MeasurementApplicationChanged = value;
            }
        }

        public CMessageApplicationChanged(object p_Sender,string p_NewApplicationId, bool p_MeasurementApplicationChanged)
            : base(p_Sender) {

            _NewApplicationId = p_NewApplicationId;
            _MeasurementApplicationChanged = p_MeasurementApplicationChanged;
        }
    }
}
