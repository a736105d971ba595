/*
 * Holds a start and end point as a plain mutable pair; it is not a CMeasurement and checks neither
 * point.
 */
namespace CyleNor.GeoModel.Common
{
    public class CTemporaryLine
    {
        private CPoint _StartPoint;
        private CPoint _EndPoint;

        public CPoint StartPoint
        {
            get => _StartPoint;
            set => _StartPoint = value;
        }

        public CPoint EndPoint
        {
            get => _EndPoint;
            set => _EndPoint = value;
        }

        public CTemporaryLine(CPoint p_StartPoint, CPoint p_EndPoint)
        {
            _StartPoint = p_StartPoint;
            _EndPoint = p_EndPoint;
        }
    }
}
