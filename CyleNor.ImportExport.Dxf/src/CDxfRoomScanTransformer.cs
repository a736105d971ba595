/*
 * For room-scan exports, adds circles and projection set-outs to the exported measurements.
 * Circles are drawn in 2D sketches with a diameter label and in the model as circles. Set-outs
 * become wireframe lines in the model. A reference-height triangle marker is drawn from the file's
 * first reference height: in 2D with a label, and in the model as a block insert. The
 * sketch-adornment overrides draw their own marks first and then call the base class.
 */
using System;
using System.Collections.Generic;

using CyleNor.Core.GeoMath; 
using CyleNor.GeoModel.Common;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;

using netDxf;
using netDxf.Blocks;
using netDxf.Tables;
using netDxf.Entities;

namespace CyleNor.ImportExport.Dxf
{
    internal class CDxfRoomScanTransformer : CDxfApplicationTransformer
    {
        #region GetsSets

        /// <summary>
        /// Circles and projection set-outs count only when not deleted; whatever the base accepts
        /// is kept.
        /// </summary>
        protected override bool IsExportMeasurement(CMeasurement p_Measurement)
        {
            return base.IsExportMeasurement(p_Measurement) || (!p_Measurement.Deleted && (p_Measurement is CCircle || p_Measurement is CProjectionSetOut)); 
        }

        #endregion

		#region Methods

		/// <summary>
		/// The base method is not called, so measurements other than circles get no 2D sketch
		/// geometry from this override.
		/// </summary>
		protected override void Paint2DSketch(ref Block p_Block, Layer p_Layer, CMeasurement p_Measurement, ITransformation3DTo2D p_Projection)
		{
			CCircle circle = p_Measurement as CCircle;
			if (circle != null)
			{
				p_Block.Entities.Add(Paint(p_Layer, circle, p_Projection));
			}
		}

		/// <summary>
		/// As with the sketch, only circles get a dimension here, a text label on the dimension
		/// layer; other types get none.
		/// </summary>
		protected override void Paint2DDimensions(ref Block p_Block, Dictionary<ELayer2d, Layer> p_Layers, CMeasurement p_Measurement, float p_Scale, ITransformation3DTo2D p_Projection)
		{ 
            CCircle circle = p_Measurement as CCircle;
			if (circle != null)
			{
                p_Block.Entities.Add(PaintDimension(Get(p_Layers, ELayer2d.Dimension),circle,p_Scale, p_Projection));                
			}            
		}
		
		/// <summary>
		/// A circle returns early; a set-out is drawn as a wireframe; any other type adds nothing
		/// to the model.
		/// </summary>
		protected override void PaintModelSketch(DxfDocument p_DxfDocument, Layer p_ModelLayer, CMeasurement p_Measurement, EModelType p_ModelType, CMeasurementCollection p_Measurements)
		{
            CCircle circle = p_Measurement as CCircle;
            if (circle != null)
            {
                p_DxfDocument.AddEntity(Paint(p_ModelLayer, circle, p_ModelType));
                return;
            }

            CProjectionSetOut projectionSetOut = p_Measurement as CProjectionSetOut;
            if (projectionSetOut != null)
            {
                Paint(p_DxfDocument, p_ModelLayer, projectionSetOut, p_Measurements, p_ModelType);
            }
		}

        #region Projection SetOut

        private void Paint(DxfDocument p_DxfDocument, Layer p_Layer, CProjectionSetOut p_SurfaceScan, CMeasurementCollection p_Measurements, EModelType p_ModelType)
        {
            // Each wireframe segment becomes a separate 3D line added directly to the document,
            // not to a block.
            IList<CTemporaryLine> wireframe = p_Measurements.GetWireframe(p_SurfaceScan);

            foreach (CTemporaryLine temporary in wireframe)
            {
                Line line = Paint3D(p_Layer, temporary, p_ModelType);
                p_DxfDocument.AddEntity(line);
            }
        }

        #endregion

        #region Circle

        private Circle Paint(Layer p_Layer, CCircle p_Circle, ITransformation3DTo2D p_Projection)
        {
			// The centre is projected to 2D and placed at Z = 0. The radius is used as stored,
			// without the unit localization that the model version applies.
			CPoint2D circlePoint2D = p_Circle.Center.ModelPoint.ToPoint2D(p_Projection);
            Vector3f circleOrigin = new Vector3f((float)circlePoint2D.X, (float)circlePoint2D.Y, 0);

            Circle circle = new Circle(circleOrigin, (float)p_Circle.Radius) 
		    {
                Layer = p_Layer
		    };
            
            return circle;
        }

		private IEntityObject PaintDimension(Layer p_Layer, CCircle p_Circle, float p_Scale, ITransformation3DTo2D p_Projection)
        {
			CPoint2D circlePoint2D = p_Circle.Center.ModelPoint.ToPoint2D(p_Projection);
			Vector3f studyPoint = new Vector3f((float)circlePoint2D.X, (float)circlePoint2D.Y, 0);
			// The label starts on the circle at 45 degrees up and right, r/√2 along each axis. For
			// r = 2, each offset is about 1.414, which puts the point exactly 2 from the centre.
			Vector3f dimensionPoint = studyPoint + new Vector3f((float)(p_Circle.Radius / Math.Sqrt(2)), (float)(p_Circle.Radius / Math.Sqrt(2)), 0);

            string sValue = CLocalization.Instance.Units.GetFormattedTextValue(p_Circle.Diameter, EResultValueType.eDistance);
			// The text height is the paper-format text height multiplied by the sketch scale, so
			// labels keep the same printed size at any scale.
			Text text = new Text(string.Format("d={0}", sValue), dimensionPoint, _PaperFormat.GetMeasure(TEXT_HEIGHT_MM) * p_Scale)
			{
				Layer = p_Layer,
				Alignment = TextAlignment.BaselineLeft,
			};

			return text;
        }

        private Circle Paint(Layer p_Layer, CCircle p_Circle, EModelType p_ModelType)
        {
            // The model type decides how GetVector3f places the centre, and the radius is
            // converted to localized distance units.
            Vector3f studyPoint = GetVector3f(p_Circle.Center, p_ModelType);
            float nRadius = (float)CLocalization.Instance.Units.GetLocalizedValue(p_Circle.Radius, EResultValueType.eDistance);

            Circle circle = new Circle(studyPoint, nRadius)
            {
                Layer = p_Layer
            };

            return circle;
        }

		#endregion

        #region SketchAdornments

		protected override void Paint2DSketchAdornments(ref Block p_Sketch, Dictionary<ELayer2d, Layer> p_Layers,
			CMeasurementFile p_MeasurementFile, CProjectedMeasurementCollection p_ProjectedMeasurements, CPair<ITransformation3DTo2D, CMeasurement> p_ProjectionItem, CDimension2D p_Dim2D, float p_Scale)
		{
            // Only the file's first reference height is drawn, and only when one exists.
            CReferenceHeight refHeight = p_MeasurementFile.GetFirstMeasurement<CReferenceHeight>();
            if (refHeight != null)
            {
                PaintReferenceHeight(ref p_Sketch, Get(p_Layers, ELayer2d.Reference), refHeight,
                                     p_ProjectionItem.First, p_Dim2D, p_Scale); 
            }

			// Crossmarks come after the reference-height marker and before the base adornments.
			Paint2DPointCrossmarks(ref p_Sketch, Get(p_Layers, ELayer2d.Crossmark), p_ProjectedMeasurements, p_ProjectionItem.First, p_Scale);

			base.Paint2DSketchAdornments(ref p_Sketch, p_Layers, p_MeasurementFile, p_ProjectedMeasurements, p_ProjectionItem, p_Dim2D, p_Scale);
		}

		#region 3D
		
		protected override void PaintSketchAdornments(IList<IEntityObject> p_Entities, Layer p_Layer, CMeasurementFile p_MeasurementFile, float p_Scale, EModelType p_Type)
		{
            // Reference Height
            CReferenceHeight refHeight = p_MeasurementFile.GetFirstMeasurement<CReferenceHeight>();
            if (refHeight != null)
            {
                PaintReferenceHeight(p_Entities, p_Layer, refHeight, p_Scale, p_Type); 
            }

			base.PaintSketchAdornments(p_Entities, p_Layer, p_MeasurementFile, p_Scale, p_Type);
		}
		
        #region ReferenceHeight

        /// <summary>
        /// Nothing is drawn when the reference height has no model point or when its projection
        /// falls outside the 2D dimension. The projection's view type chooses the symbol, and the
        /// label is placed next to it.
        /// </summary>
        private void PaintReferenceHeight(ref Block p_Sketch, Layer p_Layer, CReferenceHeight p_ReferenceHeight, ITransformation3DTo2D p_Projection, CDimension2D p_Dim2D, float p_Scale)
        {
            if (p_ReferenceHeight.ModelPoint != null)
            {
                CPoint2D point = p_ReferenceHeight.ModelPoint.ToPoint2D(p_Projection);
                if (p_Dim2D.Contains(point))
                {
                    Vector3f p_VHeightRef = new Vector3f((float)point.X, (float)point.Y, 0);
                    // Both symbols and the label offset derive from this paper-based side length,
                    // which is multiplied by the sketch scale when drawn.
                    float sideLength = _PaperFormat.GetMeasure(5);

                    if (p_Projection.IsGroundView)
                    {
                        PaintGroundViewReferenceHeight(p_Sketch, p_Layer, p_Scale, p_VHeightRef, sideLength);
                    }
                    else
                    {
                        PaintSideViewReferenceHeight(p_Sketch, p_Layer, p_Scale, p_VHeightRef, sideLength);
                    }

                    string p_HeightRefLabel = CLocalization.Instance.GetLocalizedReferenceHeight(p_ReferenceHeight.ReferenceHeight, true);
                    PaintReferenceHeightLabel(p_Sketch, p_Layer, p_Scale, p_HeightRefLabel, p_VHeightRef, sideLength);

                }
            }
        }

        private void PaintReferenceHeight(IList<IEntityObject> p_Entities, Layer p_Layer, CReferenceHeight p_ReferenceHeight, float p_Scale, EModelType p_Type)
        {
            if (p_ReferenceHeight.ModelPoint != null)
            {
                // East and north are converted to localized units. Height is used only for Model3d
                // and is otherwise 0, which flattens the marker onto the plane.
                float fEast = (float)CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ModelPoint.East, EResultValueType.eDistance);
                float fNorth = (float)CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ModelPoint.North, EResultValueType.eDistance);
                float fH = 0;
                if (p_Type == EModelType.Model3d)
				{
                    fH = (float)CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ModelPoint.H, EResultValueType.eDistance);
				}
                Vector3f vCenter = new Vector3f(fEast, fNorth, fH);

                // A localized 0.1 is passed as the block's side-length argument, and the insert
                // places the block's origin at the reference point.
                float fRadius = (float)CLocalization.Instance.Units.GetLocalizedValue(0.1, EResultValueType.eDistance);
                Block block = GetReferenceHeight(p_Layer, fRadius, p_Scale);

                Insert insert = new Insert(block, vCenter)
                {
                    Layer = p_Layer
                };
                p_Entities.Add(insert);
            }
        }

        private Block GetReferenceHeight(Layer p_Layer, float p_SideLength, float p_Scale)
        {
            // Center of gravity is also center of circumscribed circle
            
            Block block = new Block("RH")
            {
                Layer = p_Layer
            };

            // With side s, h = s·√3/6 is the distance from the centroid to each side and H = 2h
            // the distance to each corner. This centres the down-pointing triangle on the origin.
            // For s = 6, h ≈ 1.732 and H ≈ 3.464, which adds up to the triangle height s·√3/2 ≈
            // 5.196.
            float h = p_SideLength * (float)Math.Sqrt(3) / 6;                       //Also the radius of inner circle
            float H = h * 2;

            Vector3f p1 = new Vector3f(-0.5f * p_SideLength, h, 0) * p_Scale;       //Left    
            Vector3f p2 = new Vector3f(0.5f * p_SideLength, h, 0) * p_Scale;        //Right
            Vector3f p3 = new Vector3f(0, -H, 0) * p_Scale;                         //Bottom

            List<Polyline3dVertex> vertices1 = new List<Polyline3dVertex>();
            vertices1.Add(new Polyline3dVertex(p1) { Layer = p_Layer });
            vertices1.Add(new Polyline3dVertex(p2) { Layer = p_Layer });
            vertices1.Add(new Polyline3dVertex(p3) { Layer = p_Layer });
            Polyline3d pl = new Polyline3d(vertices1, true) { Layer = p_Layer };

            block.Entities.Add(pl);

            // The point marks the centroid, which is also the block's insertion origin.
            Point point = new Point(new Vector3f(0, 0, 0)) { Layer = p_Layer };     //Center
            block.Entities.Add(point);

            return block; 
        }

        private void PaintReferenceHeightLabel(Block p_Sketch, Layer p_Layer, float p_Scale, string p_HeightRefLabel, Vector3f p_VHeightRef, float p_SideLength)
        {
            // The offset is 0.625·s to the right, which is 0.125·s beyond the triangle's right
            // corner at 0.5·s. For s = 5 it is 3.125 before scaling.
            Vector3f vOffset = new Vector3f((p_SideLength * 2) / 3.2f, 0, 0) * p_Scale;
            Text text = new Text(p_HeightRefLabel, p_VHeightRef + vOffset, _PaperFormat.GetMeasure(TEXT_HEIGHT_MM) * p_Scale)
            {
                Layer = p_Layer,
                Alignment = TextAlignment.BaselineLeft,
            };
            p_Sketch.Entities.Add(text);
        }

        private void PaintSideViewReferenceHeight(Block p_Sketch, Layer p_Layer, float p_Scale, Vector3f p_VHeightRef, float p_SideLength)
        {
            // The side-view symbol is a down-pointing triangle whose apex sits on the reference
            // point, with its top edge s/2 above it.
            Vector3f p1 = new Vector3f(-0.5f * p_SideLength, 0.5f * p_SideLength, 0) * p_Scale;   //Left   
            Vector3f p2 = new Vector3f(0.5f * p_SideLength, 0.5f * p_SideLength, 0) * p_Scale;    //Right
            Vector3f p3 = new Vector3f(0, 0, 0) * p_Scale;                                        //Bottom

            Vector3f start1 = p_VHeightRef + p1;
            Vector3f end1 = p_VHeightRef + p2;
            Vector3f end2 = p_VHeightRef + p3;

            // Only X and Y go into these 2D polyline vertices; the reference point already has Z =
            // 0.
            List<PolylineVertex> vertices1 = new List<PolylineVertex>();
            vertices1.Add(new PolylineVertex(start1.X, start1.Y));
            vertices1.Add(new PolylineVertex(end1.X, end1.Y));
            vertices1.Add(new PolylineVertex(end2.X, end2.Y));
            Polyline pl = new Polyline(vertices1, true) { Layer = p_Layer };
            p_Sketch.Entities.Add(pl); 

            // A horizontal line of the same width passes through the apex and marks the reference
            // level.
            Vector3f vecStart3 = p_VHeightRef + new Vector3f(-0.5f * p_SideLength, 0, 0) * p_Scale;             //Left
            Vector3f vecEnd3 = p_VHeightRef + new Vector3f(0.5f * p_SideLength, 0, 0) * p_Scale;                //Right
            Line line = new Line(vecStart3, vecEnd3) { Layer = p_Layer };
            p_Sketch.Entities.Add(line);
        }

        private void PaintGroundViewReferenceHeight(Block p_Sketch, Layer p_Layer, float p_Scale, Vector3f p_VHeightRef, float p_SideLength)
        {
            // The ground-view symbol uses the same centroid-centred geometry as the model block,
            // but built with absolute sketch coordinates instead of a block insert.
            float h = p_SideLength * (float)Math.Sqrt(3) / 6;                        //Also the radius of inner circle
            float H = h * 2;

            Vector3f p1 = new Vector3f(-0.5f * p_SideLength, h, 0) * p_Scale;       //Left    
            Vector3f p2 = new Vector3f(0.5f * p_SideLength, h, 0) * p_Scale;        //Right
            Vector3f p3 = new Vector3f(0, -H, 0) * p_Scale;                         //Bottom

            Vector3f start1 = p_VHeightRef + p1;
            Vector3f end1 = p_VHeightRef + p2;
            Vector3f end2 = p_VHeightRef + p3; 

            List<Polyline3dVertex> vertices1 = new List<Polyline3dVertex>();
            vertices1.Add(new Polyline3dVertex(start1));
            vertices1.Add(new Polyline3dVertex(end1));
            vertices1.Add(new Polyline3dVertex(end2));
            Polyline3d pl = new Polyline3d(vertices1, true) { Layer = p_Layer };
            p_Sketch.Entities.Add(pl);

            Point point = new Point(p_VHeightRef) { Layer = p_Layer };     //Center
            p_Sketch.Entities.Add(point); 
        }
        #endregion
		#endregion
		#endregion

		#endregion
    }
}
