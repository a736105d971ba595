/*
 * Maps sensor directions (horizontal angle Hz, vertical angle V) to pixels of a live camera image
 * and back. The constructor fixes the focal length in pixels from zoom and sensor image width.
 * Init must run first with the current sensor direction, since it builds the optical axis and both
 * image axes. Projection takes dot products with these axes; the inverse rebuilds a unit direction
 * from the pixel offset.
 */
using System;
using System.Drawing;

namespace CyleNor.Core.GeoMath {

	public class CLiveImagePixelConverter {

		/// <summary>
		/// Focal length in pixels at zoom 0 for a 640-pixel-wide sensor image.
		/// </summary>
		private const double _F0 = 1800;

		private readonly CLiveImageGeometry _ImageGeometry;

		private Point _CrossHairPosition;

		private int _Orientationx;

		private int _Orientationy;

		private CVector _SnsOpticalAxis;

		private readonly double _Fh;

		private readonly double _Fv;

		private CVector _H;

		private CVector _V;

		public CLiveImagePixelConverter(int p_Zoom, CLiveImageGeometry p_ImageGeometry) {
			_ImageGeometry = p_ImageGeometry;

			// Each zoom level doubles the focal length, which also scales with sensor width.
			// Example: zoom 1 and width 1280 give 1800·2·2 = 7200.
			int m = 1 << p_Zoom;
			double c = _ImageGeometry.SensorImageSize.Width/640.0;

			_Fh = _F0 * m * c;
			_Fv = _F0 * m * c;

			_CrossHairPosition = _ImageGeometry.SensorCrosshairPosition;
		}

		public void Init(CSensorDirection p_SensorDirection, int p_ImageOrientation) {
			double sinv = Math.Sin(p_SensorDirection.NiV);
			double cosv = Math.Cos(p_SensorDirection.NiV);
			double sinhz = Math.Sin(p_SensorDirection.NiHz);
			double coshz = Math.Cos(p_SensorDirection.NiHz);
			// V counts from the vertical (cos V is the height part) and Hz from north towards
			// east, matching DirectionVector.
			_SnsOpticalAxis = new CVector(sinv * sinhz, sinv * coshz, cosv);
			// Both image axes are unit length and perpendicular to the optical axis, so dot
			// products give pixel offsets directly.
			_H = new CVector(coshz, -sinhz, 0);
			_V = new CVector(-cosv * sinhz, -cosv * coshz, sinv);

			// if the image is mirrored switch left and right
			if(p_ImageOrientation == 1) {
				_Orientationx = 1;
				_Orientationy = -1;
			} else {
				_Orientationx = -1;
				_Orientationy = 1;
			}
		}

		/// <summary>
		/// NaN angles, and directions with a non-positive dot product with the optical axis, give
		/// Point.Empty, which is (0,0). Offsets are truncated towards zero.
		/// </summary>
		public Point ToImagePoint(CSensorPoint p_SensorPoint) {
			if(Double.IsNaN(p_SensorPoint.NiHz) || Double.IsNaN(p_SensorPoint.NiV)) {
				return Point.Empty;
			}

			var direction = DirectionVector(p_SensorPoint.NiHz, p_SensorPoint.NiV);
			if(CVector.ScalarProduct(_SnsOpticalAxis, direction) > 0) {
				int imageX = _CrossHairPosition.X + _Orientationx * (int)(_Fh * CVector.ScalarProduct(_H, direction));
				int imageY = _CrossHairPosition.Y + _Orientationy * (int)(_Fv * CVector.ScalarProduct(_V, direction));

				return new Point(imageX, imageY);
			}
			return Point.Empty;
		}

		public CSensorDirection ViewToPolarCoordinates(Point p_ViewPoint) {
			return ToPolarCoordinates(_ImageGeometry.ViewToSensorImage(p_ViewPoint));
		}

		public CSensorDirection ToPolarCoordinates(Point p_ImagePoint) {
			double sx = _Orientationx * (p_ImagePoint.X - _CrossHairPosition.X);
			double sy = _Orientationy * (p_ImagePoint.Y - _CrossHairPosition.Y);

			double deltax = sx/_Fh;
			double deltaz = sy/_Fv;

			// The offsets are the components along _H and _V, and the remainder along the optical
			// axis makes the vector unit length. It becomes NaN when the offset exceeds the focal
			// length.
			var direction = deltax * _H + deltaz * _V + Math.Sqrt(1 - deltax * deltax - deltaz * deltaz) * _SnsOpticalAxis;
			// Converts back to V from the vertical and Hz from north, inverting DirectionVector.
			double v = Math.Atan2(Math.Sqrt(direction.DeltaEast * direction.DeltaEast + direction.DeltaNorth * direction.DeltaNorth), direction.DeltaH);
			double hz = Math.Atan2(direction.DeltaEast, direction.DeltaNorth);

			return new CSensorDirection(Double.NaN, Double.NaN, hz, v, 5);
		}

		private CVector DirectionVector(double p_Hz, double p_V) {
			double sinv = Math.Sin(p_V);
			double cosv = Math.Cos(p_V);
			double sinhz = Math.Sin(p_Hz);
			double coshz = Math.Cos(p_Hz);
			var direction = new CVector(sinv * sinhz, sinv * coshz, cosv);

			return direction;
		}
	}

}
