using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Common {
    /// <summary>
    /// This event is used to publish the view projection to other applications.
    /// </summary>
    public class CMessageProjectionChanged : CDispatcherMessage {

        private readonly ITransformation3DTo2D _Projection;

        public ITransformation3DTo2D Projection {
            get {
                return _Projection;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_Projection"></param>
        public CMessageProjectionChanged(object p_Sender, ITransformation3DTo2D p_Projection) : base(p_Sender) {

            _Projection = p_Projection;
        }
    }
}
