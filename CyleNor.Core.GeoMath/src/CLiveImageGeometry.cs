/*
 * Maps points between a sensor image and a view that shows the image centered, positioned by a
 * crosshair. Update stores the view size and crosshair and computes the offset, zoom and the
 * crosshair's view position, which both conversions read, so it must run after each view or
 * crosshair change. The constructor runs it once with a 100×100 view. Unless FixedSize is set, the
 * image is scaled to cover the view when the view is larger in either dimension.
 */
using System.Drawing;

namespace CyleNor.Core.GeoMath
{
	public class CLiveImageGeometry
	{
		private readonly float _AspectRatio;
		
		public Size ViewSize
		{
			get; private set;
		}
		
		public Point Offset
		{
			get; private set;
		}
		
		public Size ViewImageSize
		{
			get; private set;
		}
		
		public Point ViewCrosshairPosition
		{
			get; private set;
		}
		
		public Point SensorCrosshairPosition
		{
			get; private set;
		}
		
		public Size SensorImageSize
		{
			get; private set;
		}
		
		public bool FixedSize
		{
			get; private set;
		}
		
		public double ZoomFactor
		{
			get; private set;
		}
		
		public CLiveImageGeometry (Size p_SensorImageSize, bool p_FixedSize)
		{
			SensorImageSize = p_SensorImageSize;
			FixedSize = p_FixedSize;
			
			// Set once from the sensor size; a zero height gives infinity or NaN rather than an
			// exception.
			_AspectRatio = (float)SensorImageSize.Width / SensorImageSize.Height;
			
			Update (new Size (100, 100), new Point (50, 50));
		}
		
		
		public Point ViewToSensorImage (Point p_ViewPoint)
		{
			// This inverts SensorImageToView up to int truncation: with zoom 2, view crosshair
			// (200, 150) and sensor crosshair (100, 75), view point (210, 150) maps to sensor
			// point (105, 75).
			int x = SensorCrosshairPosition.X + (int)((p_ViewPoint.X - ViewCrosshairPosition.X) / ZoomFactor);
			int y = SensorCrosshairPosition.Y + (int)((p_ViewPoint.Y - ViewCrosshairPosition.Y) / ZoomFactor);
			
			return new Point (x, y);
		}
		
		
		public Point SensorImageToView (Point p_SensorImagePoint)
		{
			int x = ViewCrosshairPosition.X + (int)((p_SensorImagePoint.X - SensorCrosshairPosition.X) * ZoomFactor);
			int y = ViewCrosshairPosition.Y + (int)((p_SensorImagePoint.Y - SensorCrosshairPosition.Y) * ZoomFactor);
			
			return new Point (x, y);
		}
		
		
		public bool Update (Size p_ViewSize, Point p_CrosshairPosition)
		{
			ViewSize = p_ViewSize;
			SensorCrosshairPosition = p_CrosshairPosition;
			
			ZoomFactor = 1.0;
			
			// Half the size difference centers the image; it is negative when the sensor is
			// larger, so the image overhangs the view equally on both sides.
			int offsetX = (ViewSize.Width - SensorImageSize.Width) / 2;
			int offsetY = (ViewSize.Height - SensorImageSize.Height) / 2;
			
			var imageW = SensorImageSize.Width;
			var imageH = SensorImageSize.Height;
			
			if (!FixedSize)
			{
				if (offsetX > 0 || offsetY > 0)
				{
					// A relatively wider view fills its width and lets the height overflow: sensor
					// 640×480 in view 1000×600 gives 1000×750, zoom 1.5625 and offset (0, -75).
					if ((float)ViewSize.Width / ViewSize.Height > _AspectRatio)
					{
						imageW = ViewSize.Width;
						imageH = (int)(ViewSize.Width / _AspectRatio);
						offsetX = 0;
						offsetY -= (imageH - SensorImageSize.Height) / 2;
						ZoomFactor = (double)imageW / SensorImageSize.Width;
					}
					else
					{
						imageW = (int)(ViewSize.Height * _AspectRatio);
						imageH = ViewSize.Height;
						offsetX -= (imageW - SensorImageSize.Width) / 2;
						offsetY = 0;
						ZoomFactor = (double)imageH / SensorImageSize.Height;
					}
				}
			}
			
			int newViewCrosshairPositionX = (int)(p_CrosshairPosition.X * ZoomFactor) + offsetX;
			int newViewCrosshairPositionY = (int)(p_CrosshairPosition.Y * ZoomFactor) + offsetY;
			
			// ZoomFactor, ViewSize and the sensor crosshair are already stored at this point; the
			// return value reports only whether the offset or the view crosshair moved.
			var bIsUpdateNeeded = (offsetX != Offset.X) || (offsetY != Offset.Y) || (newViewCrosshairPositionX != ViewCrosshairPosition.X) || (newViewCrosshairPositionY != ViewCrosshairPosition.Y);
			
			if (bIsUpdateNeeded)
			{
				ViewImageSize = new Size (imageW, imageH);
				Offset = new Point (offsetX, offsetY);
				ViewCrosshairPosition = new Point (newViewCrosshairPositionX, newViewCrosshairPositionY);
			}
			
			return bIsUpdateNeeded;
		}
	}
}
