/*
 * Message asking for the viewfinder to open. Its four constructors chain down to the five-argument
 * one, which alone sets the four readonly fields. The shorter forms fill in defaults: not locked,
 * the Normal configuration, no reference point and no next application.
 */
using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message used to open the viewfinder application.
    /// </summary>
    public class CMessageOpenViewfinder : CDispatcherMessage {

        /// <summary>
        /// Null unless a caller of the four- or five-argument constructor supplies one.
        /// </summary>
        private readonly string _NextApplicationId;
        /// <summary>
        /// Normal unless a caller of the four- or five-argument constructor supplies another value.
        /// </summary>
        private readonly EViewfinderControlConfiguration _Configuration;
        private readonly bool _OpenLocked;
        /// <summary>
        /// Only the five-argument constructor can set this; every other path leaves it null.
        /// </summary>
        private readonly CSensorPoint _ReferencePoint;

        /// <summary>
        /// application after viewfinder has been closed.
        /// </summary>
        public string NextApplicationId {
            get {
                return _NextApplicationId;
            }
        }

        public bool OpenLocked {
            get {
                return _OpenLocked;
            }
        }

        public EViewfinderControlConfiguration Configuration {
            get {
                return _Configuration;
            }
        }

        public CSensorPoint ReferencePoint {
            get {
                return _ReferencePoint;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        public CMessageOpenViewfinder(object p_Sender) :
            this(p_Sender, false) {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_OpenLocked"></param>
        public CMessageOpenViewfinder(object p_Sender, bool p_OpenLocked)
            :
            this(p_Sender, p_OpenLocked, EViewfinderControlConfiguration.Normal, null) {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_OpenLocked"></param>
        /// <param name="p_Configuration"></param>
        /// <param name="p_NextApplicationId"></param>
		public CMessageOpenViewfinder(object p_Sender, bool p_OpenLocked, EViewfinderControlConfiguration p_Configuration,
                                       string p_NextApplicationId) :
            this(p_Sender, p_OpenLocked, p_Configuration, null, p_NextApplicationId) {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_OpenLocked"></param>
        /// <param name="p_Configuration"></param>
        /// <param name="p_ReferencePoint"></param>
        /// <param name="p_NextApplicationId"></param>
		public CMessageOpenViewfinder(object p_Sender, bool p_OpenLocked, EViewfinderControlConfiguration p_Configuration,
                                       CSensorPoint p_ReferencePoint, string p_NextApplicationId)
            : base(p_Sender) {

            // The one-argument form ends here with false, Normal, a null reference point and a
            // null next id. The two-argument form passes null to the four-argument constructor's
            // string parameter, since that is the only four-argument constructor.
            _Configuration = p_Configuration;
            _OpenLocked = p_OpenLocked;
            _ReferencePoint = p_ReferencePoint;
            _NextApplicationId = p_NextApplicationId;
        }
    }
}
