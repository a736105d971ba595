/*
 * Converts the item's DXF file in the output folder into a PDF with the same base name, using a
 * converter object set up with page size, colour mode, per-pen line widths and one excluded layer.
 * Files whose measurements report no dimension are skipped without touching progress. Otherwise
 * progress advances by this transformer's portion whether conversion succeeds or throws.
 */
using System.IO;
using System.Collections.Generic;

using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;

namespace CyleNor.ImportExport.Dxf
{
    internal class CDxf2PdfApplicationTransformer : CApplicationTransformer
    {
        #region Methods

        protected override void Transform(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile,
            Dictionary<string, string> p_SnapshotIdsAndPoints,
            string p_OutputPath, CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled)
		{
            // This return comes before the try block, so the finally step never runs and a skipped
            // file adds nothing to progress.
            if (p_MeasurementFile.Measurements.GetDimension() == null)
            {
                return;
            }
			try
			{ 
                string dxfName = Path.Combine(p_OutputPath, p_Item.DisplayName + ".dxf");
                string pdfName = Path.Combine(p_OutputPath, p_Item.DisplayName + ".pdf");

                // All settings are applied before Convert, which reads InputFile and writes the
                // PDF to the path it is given.
                DWGTOPDFXLib.ConvertPDFClass conv = new DWGTOPDFXLib.ConvertPDFClass();
                conv.AddExcudeLayer("ALRINOR_3D");
                conv.Width = 420;
                conv.Height = 297;
                conv.ColorMode = 1;
                conv.InputFile = dxfName;
                // Widths are assigned per pen index 1 to 7; the first argument is the index and
                // the second its width.
                conv.set_PenWidth(1, 0.21);
                conv.set_PenWidth(2, 0.26);
                conv.set_PenWidth(3, 0.35);
                conv.set_PenWidth(4, 0.1);
                conv.set_PenWidth(5, 0.55);
                conv.set_PenWidth(6, 0.13);
                conv.set_PenWidth(7, 0.17);
                conv.PsPath = ".\\PS";
                conv.Convert(pdfName);
            }
			catch
			{
				throw;
			}
			finally
			{
				// The cast truncates the portion, so a portion of 12.7 adds 12 percent.
				p_Progress.PercentCompleted += (int) p_TransformerPortion;
			} 
		}
        #endregion
    }
}
