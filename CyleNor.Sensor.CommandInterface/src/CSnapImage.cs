/*
 * Holds one snapshot: image bytes and a crosshair point fixed at construction, plus a sensor
 * direction that stays at its default until the setter or SetDirection assigns it.
 */
using System.Drawing;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public class CSnapImage : ISnapImage
    {
        private byte[] _JpgData;
        private Point _Crosshair;
        private CSensorDirection _Direction;
        public byte[] Data
        {
            get { return _JpgData; }
        }
        public CSensorDirection Direction
        {
            get { return _Direction; }
            set { _Direction = value; }
        }
        public Point Crosshair
        {
            get { return _Crosshair; }
        }
        public CSnapImage(byte[] p_JpegData, Point p_Crosshair)
        {
            // Stores the caller's array reference, so Data returns that same array.
            _JpgData = p_JpegData;
            _Crosshair = p_Crosshair;
        }
        public void SetDirection(CSensorDirection p_Direction)
        {
            _Direction = p_Direction;
        }
    }
}
