/*
 * Message carrying the measurement file item to load; the item is fixed at construction and
 * exposed read-only.
 */
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.Application.Common {
    /// <summary>
    /// This event will be scheduled to load the choosen file.
    /// </summary>
    public class CMessageLoadMeasurementFile : CDispatcherMessage {

        /// <summary>
        /// Stored as given, with no null check.
        /// </summary>
        private readonly CItemMeasurementFile _MeasurementFile;

        public CItemMeasurementFile MeasurementFile {
            get {
                return _MeasurementFile;
            }
        }

        public CMessageLoadMeasurementFile(object p_Sender, CItemMeasurementFile p_MeasurementFile)
            : base(p_Sender) {

            _MeasurementFile = p_MeasurementFile;
        }
    }
}
