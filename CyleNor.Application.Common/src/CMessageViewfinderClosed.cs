using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;
using System.Drawing;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message sent with a sensor direction and a crosshair offset, both readonly and set once in
    /// the constructor. Point is a value type, so the offset is copied into the message and later
    /// changes to the caller's variable do not affect it.
    /// </summary>
    public class CMessageViewfinderClosed : CDispatcherMessage {

        private readonly CSensorDirection _SensorDirection;

        private readonly Point _CrosshairOffset;

        public CSensorDirection SensorDirection {
            get {
                return _SensorDirection;
            }
        }

        public Point CrosshairOffset {
            get {
                return _CrosshairOffset;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_SensorDirection"></param>
        /// <param name="p_CrosshairOffset"></param>
        public CMessageViewfinderClosed(object p_Sender, CSensorDirection p_SensorDirection, Point p_CrosshairOffset) :
            base(p_Sender) {

            _SensorDirection = p_SensorDirection;
            _CrosshairOffset = p_CrosshairOffset;
        }
    }
}
