using System;
using System.Drawing;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
	/// <summary>
	/// Collects a crosshair position and one base64 JPEG from the data items of an image reply and
	/// packs them into a CSnapImage. Consolidate is called once per received item, and GetResult
	/// then hands over what was collected.
	/// </summary>
	internal class CImageBuilder : IResultBuilder
	{
		private Point _Crosshair;

		private byte[] _JpgData;

		public CImageBuilder()
		{
			// The value (-1, -1) remains in the result for any coordinate that no XCh or YCh item
			// sets.
			_Crosshair = new Point(-1, -1);
		}

		public object GetResult()
		{
			// The image bytes are handed over and cleared, but the crosshair is kept, so a later
			// result reuses the last coordinates unless new ones arrive.
			byte[] jpgData = _JpgData;
			_JpgData = null;
			return new CSnapImage(jpgData, _Crosshair);
		}

		public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
		{
			switch (p_Id)
			{
				case EDataIdentifier.XCh:
					{
						// _Crosshair is a Point struct held in a field, so setting X changes the
						// stored value in place.
						_Crosshair.X = p_Token.GetIntValue();
						break;
					}
				case EDataIdentifier.YCh:
					{
						_Crosshair.Y = p_Token.GetIntValue();
						break;
					}
				case EDataIdentifier.ImgLow:
				case EDataIdentifier.ImgNorm:
				case EDataIdentifier.ImgHigh:
				case EDataIdentifier.ImgMega:
					{
						string jpgString = p_Token.GetStringValue();
						// Whichever of the four image sizes arrives last replaces any earlier
						// bytes; text that is not valid base64 makes Convert throw
						// FormatException.
						_JpgData = Convert.FromBase64String(jpgString);
						break;
					}
				default:
					// Any other identifier is rejected, with its enum name as the error detail.
					throw new CExceptionCommandInterface(ID.IdeInvalidDataId, Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
			}
		}
	}
}
