/*
 * Registers the "pdf" output format for DXF data, and creates a CDxf2PdfApplicationTransformer for
 * every application id because the id is ignored.
 */
using CyleNor.Core.Messaging;
using CyleNor.ImportExport.Common;
using CyleNor.Core.Tools;

namespace CyleNor.ImportExport.Dxf
{
    public class CDxf2PdfTransformer : CDataTransformer
    {
        public override string Format
        {
            get { return "pdf"; }
        }

        protected override CApplicationTransformer CreateApplicationTransformer(string p_ApplicationId)
        {
            return new CDxf2PdfApplicationTransformer();
        }
    }
}
