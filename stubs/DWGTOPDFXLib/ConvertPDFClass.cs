// Plain stand-in for the DWGTOPDFX COM library's ConvertPDFClass (a DXF to PDF renderer, Windows only):
// it renders no drawing; Convert writes a valid PDF with one blank page of the set paper size (mm).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DWGTOPDFXLib
{
    public class ConvertPDFClass
    {
        private readonly List<string> _ExcludedLayers = new List<string>();
        private readonly Dictionary<int, double> _PenWidths = new Dictionary<int, double>();

        public double Width { get; set; }
        public double Height { get; set; }
        public int ColorMode { get; set; }
        public string InputFile { get; set; }
        public string PsPath { get; set; }

        public void AddExcudeLayer(string layerName)
        {
            _ExcludedLayers.Add(layerName);
        }

        public void set_PenWidth(int pen, double width)
        {
            _PenWidths[pen] = width;
        }

        /// <summary>
        /// Renders nothing, unlike the library's converter, which draws the DXF: the output is one
        /// blank page of Width by Height millimetres in points, so a Width of 210 gives a MediaBox
        /// width of 595.28.
        /// </summary>
        public void Convert(string outputFile)
        {
            if (!File.Exists(InputFile))
            {
                throw new FileNotFoundException("DXF input not found", InputFile);
            }

            string w = (Width * 72 / 25.4).ToString("0.##", CultureInfo.InvariantCulture);
            string h = (Height * 72 / 25.4).ToString("0.##", CultureInfo.InvariantCulture);
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + w + " " + h + "] >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(outputFile, pdf.ToString(), Encoding.ASCII);
        }
    }
}
