/*
 * Supplies scan spacing presets for a slider, keeping one preset table per distance unit and
 * choosing the table by the user's configured unit. Each table pairs spacing values in meters with
 * display tags. Text labels show the spacing in the unit's own notation, and the final 0.0 entry
 * carries an image tag. Callers read the active table or a single spacing by index, while
 * GetMaxSpacing looks across every table regardless of the current unit.
 */
using System;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.Core.Localization;

namespace CyleNor.Application.RoomScan
{
	internal class CSliderValues
	{
		public CSliderValues()
		{
			// The same Image instance is shared as the tag of the last entry in every table.
			Image varSliderIcon = CImageLoader.Load("images/popup/slider/roomscanspacevariable.png");

            // Position in this array is the lookup key, because GetTaggedScanSpacings casts
            // UnitDistance to int, so the order must follow that enum's numeric values. The
            // inch-based tables hold eight entries, while the others hold seven.
            _TaggedScanSpacings = new CTaggedValueCollection[]
			{
				new CTaggedValueCollection(
          new double[] { 0.01, 0.02, 0.05, 0.10, 0.25, 0.50, 0.0 },
          new object[] { "1cm", "2cm", "5cm", "10cm", "25cm", "50cm", varSliderIcon }
        ),
        new CTaggedValueCollection(
          new double[] { 0.01, 0.02, 0.05, 0.10, 0.25, 0.50, 0.0 },
          new object[] { "1cm", "2cm", "5cm", "10cm", "25cm", "50cm", varSliderIcon }
        ),
        new CTaggedValueCollection(
          new double[] { 0.01, 0.02, 0.05, 0.10, 0.25, 0.50, 0.0 },
          new object[] { "10mm", "20mm", "50mm", "100mm", "250mm", "500mm", varSliderIcon }
        ),
				new CTaggedValueCollection(
				  new double[] { CUnitConverter.InToMeter(0.5), CUnitConverter.InToMeter(1.0), CUnitConverter.InToMeter(2.0), CUnitConverter.InToMeter(4.0), CUnitConverter.InToMeter(12.0), CUnitConverter.InToMeter(16.0), CUnitConverter.InToMeter(24.0), 0.0 },
				  new object[] { "1/2\"", "1\"", "2\"", "4\"", "12\"", "16\"", "24\"", varSliderIcon }
				),
				new CTaggedValueCollection(
				  new double[] { CUnitConverter.InToMeter(0.5), CUnitConverter.InToMeter(1.0), CUnitConverter.InToMeter(2.0), CUnitConverter.InToMeter(4.0), CUnitConverter.InToMeter(12.0), CUnitConverter.InToMeter(16.0), CUnitConverter.InToMeter(24.0), 0.0 },
				  new object[] { "1/2\"", "1\"", "2\"", "4\"", "12\"", "16\"", "24\"", varSliderIcon }
				),
				new CTaggedValueCollection(
				  new double[] { CUnitConverter.InToMeter(0.5), CUnitConverter.InToMeter(1.0), CUnitConverter.InToMeter(2.0), CUnitConverter.InToMeter(4.0), CUnitConverter.InToMeter(12.0), CUnitConverter.InToMeter(16.0), CUnitConverter.InToMeter(24.0), 0.0 },
				  new object[] { "1/2\"", "1\"", "2\"", "4\"", "12\"", "16\"", "24\"", varSliderIcon }
				),
				new CTaggedValueCollection(
					new double[] { CUnitConverter.YdToMeter(0.01), CUnitConverter.YdToMeter(0.02), CUnitConverter.YdToMeter(0.05), CUnitConverter.YdToMeter(0.1), CUnitConverter.YdToMeter(0.25), CUnitConverter.YdToMeter(0.5), 0.0 },
          new object[] { "0.01yd", "0.02yd", "0.05yd", "0.1yd", "0.25yd", "0.5yd", varSliderIcon }
				),
      };
		}

	    public CTaggedValueCollection GetTaggedScanSpacings()
		{
			// A UnitDistance whose integer value falls outside 0 to 6 throws
			// IndexOutOfRangeException.
			return _TaggedScanSpacings[(int) CConfiguration.Instance.UserSettings.UnitDistance];
		}
		
		public double GetMaxSpacing()
		{
		  // Starts at double.MinValue so the first table's maximum always replaces it.
		  double max = double.MinValue;
		  
		  foreach(CTaggedValueCollection spacings in _TaggedScanSpacings)
		  {
		    // Values from all seven tables are compared in meters, so the result can come from a
		    // unit other than the one the user has selected.
		    max = Math.Max(max, spacings.GetMaxValue());
		  }
		  
		  return max;
		}

	  public double GetScanSpacing(int p_Index)
		{
		  // The valid range for p_Index depends on the active unit: 0 to 6 for the seven-entry
		  // tables and 0 to 7 for the inch tables. The last index returns 0.0.
		  return GetTaggedScanSpacings().TaggedValues[p_Index].Value;
		}
    private readonly CTaggedValueCollection[] _TaggedScanSpacings;
  }
}
