/*
 * Describes an output paper sheet, either A3 in millimetres or US Tabloid in inches, with an
 * orientation. Instances are made only through GetFormat, which picks the sheet from the user's
 * distance unit. Margins and other measures given in millimetres are returned in the sheet's own
 * unit by GetMeasure, so they match PaperSize.
 */
using System;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;

namespace CyleNor.ImportExport.Common
{
    public class CPaperFormat
    {
        private readonly SizeF _size;
        private readonly EPaperFormat _format;
        private readonly EPaperOrientation _orientation;

        public SizeF PaperSize { get { return _size; } }

        public EPaperOrientation Orientation { get { return _orientation; } }

        public EPaperFormat Format { get { return _format; } }

        /// <summary>
        /// A 20 mm left margin and 5 mm other margins, expressed in the sheet's unit.
        /// </summary>
        public float LeftBorderlineMargin { get { return GetMeasure(_format, 20); } }

        public float BorderlineMargin {get { return GetMeasure(_format, 5); }}

        /// <summary>
        /// Base sizes are landscape. A3 is 416 x 293, and Tabloid 432 x 279 mm is converted to
        /// inches. Vertical orientation swaps width and height. A format outside these two would
        /// keep a size of 0,0.
        /// </summary>
        public static SizeF GetSize(EPaperFormat format, EPaperOrientation orientation)
        {
            var size = new SizeF(0, 0);

            if (format == EPaperFormat.A3)
            {
                size.Height = 293;
                size.Width = 416;
            }
            else if (format == EPaperFormat.UsTabloid)
            {
                size.Height = (float)CUnitConverter.MmToIn(279);
                size.Width = (float)CUnitConverter.MmToIn(432);
            }

            if (orientation == EPaperOrientation.Vertical)
            {
                var temp = size.Width;
                size.Width = size.Height;
                size.Height = temp;
            }

            return size;
        }
        public static CPaperFormat GetFormat(EPaperOrientation orientation)
        {
            CPaperFormat format;
            // The inch, foot and feet-inch units select Tabloid. Every other unit selects A3.
            switch (CConfiguration.Instance.UserSettings.UnitDistance)
            {
                case EUnitDistance.Inch:
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                    format = GetFormat(EPaperFormat.UsTabloid, orientation);
                    break;
                default:
                    format = GetFormat(EPaperFormat.A3, orientation);
                    break;
            }

            return format;
        }


        private static CPaperFormat GetFormat(EPaperFormat format, EPaperOrientation orientation)
        {
            return new CPaperFormat(GetSize(format, orientation), format, orientation);
        }

        /// <summary>
        /// The template file name depends only on the format. Anything other than Tabloid gets the
        /// A3 template.
        /// </summary>
        public static string GetDxfTemplateName(CPaperFormat paperFormat)
        {
             string dxfTemplateName;
             switch (paperFormat.Format)
             {
                 case EPaperFormat.UsTabloid:
                     dxfTemplateName = "USTabloid_Vorlage_skywalker_inch_AC11.dxf";
                     break;
                 default:
                     dxfTemplateName = "DINA3_Vorlage_skywalker_297x420_AC2000.dxf";
                     break;
             }

            return dxfTemplateName;
        }

        private CPaperFormat(SizeF size, EPaperFormat format, EPaperOrientation orientation)
        {
            _size = size;
            _format = format;
            _orientation = orientation;
        }

        /// <summary>
        /// Get measure intepreted in given paper format
        /// </summary>
        /// <param name="measureInMm">measure in [mm]</param>
        /// <returns>measure  of paper</returns>
        public float GetMeasure(float measureInMm)
        {
            return GetMeasure(_format, measureInMm);
        }
        /// <summary>
        /// A3 returns millimetres unchanged. Tabloid converts with CUnitConverter.MmToIn. Any other
        /// enum value throws ArgumentException.
        /// </summary>
        private static float GetMeasure(EPaperFormat paperFormat, float valueInMm)
        {
            float measure = 0;
            switch (paperFormat)
            {
                case EPaperFormat.A3:
                    measure = valueInMm;
                    break;

                case EPaperFormat.UsTabloid:
                    measure = (float)CUnitConverter.MmToIn(valueInMm);
                    break;

                default:
                    throw new ArgumentException("Unknown paper format");
            }

            return measure;
        }

    }
}
