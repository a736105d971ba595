/*
 * Registers the "dxf" output format and picks the DXF application transformer by application id,
 * choosing between the DISTO, ROOMSCAN and PROJECTOR variants.
 */
using CyleNor.ImportExport.Common;

namespace CyleNor.ImportExport.Dxf
{
    internal enum EModelType { Model3d, Model2d }
    internal enum ELayer2d { Sketch, Dimension, Crossmark, PointId, Height, Hatching, Reference, PointEntity }

    public class CDxfTransformer : CDataTransformer
    {
        public override string Format
        {
            get { return "dxf"; }
        }

        protected override CApplicationTransformer CreateApplicationTransformer(string p_ApplicationId)
        {
            CDxfApplicationTransformer transformer;
            switch (p_ApplicationId)
            {
                case "DISTO": transformer = new CDxfDistoTransformer(); break;
                case "ROOMSCAN": transformer = new CDxfRoomScanTransformer(); break;
                case "PROJECTOR": transformer = new CDxfProjectorTransfomer(); break;
                // Any other id, including null, lands here, so an unknown application gets the
                // DISTO transformer and no error is raised.
                default: transformer = new CDxfDistoTransformer(); break;
            }
            return transformer;
        }
    }
}
