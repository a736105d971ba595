/*
 * For Disto exports, adds point crossmarks on the crossmark layer to each 2D sketch block and then
 * lets the base DXF transformer add its own adornments.
 */
using System.Collections.Generic;

using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Core.Tools;

using netDxf;
using netDxf.Blocks;
using netDxf.Tables;
using netDxf.Entities;
using CyleNor.Core.Localization;

namespace CyleNor.ImportExport.Dxf
{
    internal class CDxfDistoTransformer : CDxfApplicationTransformer
    {
        #region Methods

        protected override void Paint2DSketchAdornments(ref Block p_Sketch, Dictionary<ELayer2d, Layer> p_Layers,
			CMeasurementFile p_MeasurementFile, CProjectedMeasurementCollection p_ProjectedMeasurements, CPair<ITransformation3DTo2D, CMeasurement> p_ProjectionItem, CDimension2D p_Dim2D, float p_Scale)
        {
            // Crossmarks are added before the base call, so they precede the base adornments in
            // the block's entity list.
            Paint2DPointCrossmarks(ref p_Sketch, Get(p_Layers, ELayer2d.Crossmark), p_ProjectedMeasurements, p_ProjectionItem.First, p_Scale);

            base.Paint2DSketchAdornments(ref p_Sketch, p_Layers, p_MeasurementFile, p_ProjectedMeasurements, p_ProjectionItem, p_Dim2D, p_Scale);
        }

        #endregion
    }
}
