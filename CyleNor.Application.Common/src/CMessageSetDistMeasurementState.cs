using CyleNor.Core.Messaging;
using System.Drawing;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message is used to set status of distance measurement.
    /// </summary>
    public class CMessageSetDistMeasurementState : CDispatcherMessage {

        private Image _OnImage;
        private Image _OffImage;

        /// <summary>
        /// On state image
        /// </summary>
        public Image OnImage {
            get {
                return _OnImage;
            }
            set {
                _OnImage = value;
            }
        }

        /// <summary>
        /// Off state image
        /// </summary>
        public Image OffImage {
            get {
                return _OffImage;
            }
            set {
                _OffImage = value;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_Sender">sender</param>
        /// <param name="p_OnImage">On state image</param>
        /// <param name="p_OffImage">Off state image</param>
        public CMessageSetDistMeasurementState(object p_Sender, Image p_OnImage, Image p_OffImage)
            : base(p_Sender) {
            _OnImage = p_OnImage;
            _OffImage = p_OffImage;
        }
    }
}
