/*
 * For Projector exports, the base export set is widened to include projection surfaces, projection
 * set-outs and alignments. Each live projected point gets a marker in the 2D sketch: a circle if
 * the projection's measurement contains it, a cross otherwise. The base adornments follow.
 */
using System.Collections.Generic;

using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Core.Tools;

using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace CyleNor.ImportExport.Dxf
{
    internal class CDxfProjectorTransfomer : CDxfApplicationTransformer
    {
        protected override bool IsExportMeasurement(CMeasurement p_Measurement)
        {
            // && binds tighter than ||, so the Deleted check applies only to the three added
            // types; anything the base accepts stays exported as is.
            return base.IsExportMeasurement(p_Measurement) || 
                (p_Measurement is CProjectionSurface || p_Measurement is CProjectionSetOut || p_Measurement is CAlignment) && !p_Measurement.Deleted;
        }

        protected override void Paint2DSketchAdornments(ref Block p_Sketch, Dictionary<ELayer2d, Layer> p_Layers, CMeasurementFile p_MeasurementFile,
            CProjectedMeasurementCollection p_ProjectedMeasurements, CPair<ITransformation3DTo2D, CMeasurement> p_ProjectionItem, CDimension2D p_Dim2D, float p_Scale)
        {
            // Deleted measurements and anything that is not a CPoint get no marker.
            foreach (CMeasurement measurement in p_ProjectedMeasurements)
            {
                if (!measurement.Deleted && measurement is CPoint)
                {
                    CPoint point = (CPoint)measurement;
                    // If the projection's measurement is null, every point falls through to a
                    // cross mark.
                    if (p_ProjectionItem.Second != null && p_ProjectionItem.Second.Contains(point))
                    {
                        Paint2DCircleMark(ref p_Sketch, Get(p_Layers, ELayer2d.Crossmark), p_ProjectionItem.First, p_Scale, point);
                    }
                    else
                    {
                        Paint2DCrossMark(ref p_Sketch, Get(p_Layers, ELayer2d.Crossmark), p_ProjectionItem.First, p_Scale, point);
                    }
                }
            }

            base.Paint2DSketchAdornments(ref p_Sketch, p_Layers, p_MeasurementFile, p_ProjectedMeasurements, p_ProjectionItem, p_Dim2D, p_Scale);
        }
    }
}
