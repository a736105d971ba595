/*
 * Exports a measurement file to DXF as three drawings: a paper sheet built from a template, a 3D
 * model and a flattened 2D model. Transform runs them in that order, checks the cancel delegate
 * between stages and advances progress. The paper path loads the template and fills its
 * placeholder texts. It then computes one scale shared by all projections and paints blocks for
 * each projection: sketch, dimensions and hatching. These are inserted shrunk by that scale before
 * the scale placeholder is filled. Create2DModels stores the paper format in _PaperFormat, so
 * every paper-sized helper must run after it. Subclasses add drawing through virtual hooks that
 * are empty here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using CyleNor.Core.Localization;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using CyleNor.Core.Tools;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using Point = netDxf.Entities.Point;

namespace CyleNor.ImportExport.Dxf
{
    internal abstract class CDxfApplicationTransformer : CApplicationTransformer
    {
        /// <summary>
        /// Placeholder that GetSubstitution returns for slot 10, so the template keeps it through
        /// SubstituteText until SubstituteScale replaces it with the computed scale.
        /// </summary>
        protected const String SUBST_SCALE = "%scale";
        /// <summary>
        /// Margin passed through GetMeasure and kept free on each side of a grid cell when
        /// GetScaleToFit fits a projection into it.
        /// </summary>
        protected const float INNER_MARGIN = 4;
        /// <summary>
        /// Base size passed through GetMeasure for every paper label. Crossmarks, circle marks and
        /// label offsets are derived from it as a quarter of that height.
        /// </summary>
        protected const float TEXT_HEIGHT_MM = 1.8f;
        /// <summary>
        /// Model-side distance, localized as eDistance. It sets the 3D crossmark size, the 3D point
        /// ID text height and the width of the secure point icon.
        /// </summary>
        protected const float SECURE_POINT_MARK_SIZE_3D = 0.1f;

        /// <summary>
        /// Layer names are built as prefix, underscore, postfix. Get2dLayers and CreateModel use
        /// the same postfixes, so the same kind of content lands on identically named layers in all
        /// three files.
        /// </summary>
        private const string LAYER_PREFIX = "Alrinor_3DDisto";
        private const string LAYER_POSTFIX_2D = "2D";
        private const string LAYER_POSTFIX_3D = "3D";
        private const string LAYER_POSTFIX_REFERENCE = "ref";
        private const string LAYER_POSTFIX_DIMENSION = "dim";
        private const string LAYER_POSTFIX_POINT_ID = "ID";
        private const string LAYER_POSTFIX_POINT = "point";
        private const string LAYER_POSTFIX_HEIGHT = "height";
        private const string LAYER_POSTFIX_HATCH = "hatch";
        private const string LAYER_POSTFIX_POINT_ENTITY = "point_entity";
        private const string LAYER_POSTFIX_SURFACESCAN = "surfacescan";

        /// <summary>
        /// Null until Create2DModels assigns it. GetMaxScale, SubstituteScale and all mark, text
        /// and hatch sizing read it, so none of them may run before that assignment.
        /// </summary>
        protected CPaperFormat _PaperFormat;
        /// <summary>
        /// Created on first use by Get3DCrossMark and reused by every later 3D crossmark insert.
        /// The layer and size of that first call stay fixed for the lifetime of the instance.
        /// </summary>
        protected Block _Crossmark3d;


        #region Application specific overrides

        /// <summary>
        /// Writes nothing when the measurements have no dimension or there is no current sensor
        /// location. Cancellation is checked only between the three exports. A cancel during the
        /// paper export stops its sketch loop, but the sheet painted so far is still saved.
        /// </summary>
        protected override void Transform(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile, Dictionary<string, string> p_SnapshotIdsAndPoints,
                                          String p_OutputPath, CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled)
        {
            if (p_MeasurementFile.Measurements.GetDimension() == null ||
                p_MeasurementFile.CurrentSensorLocation == null)
            {
                // if no extent available then return without any result
                return;
            }

            // The transformer's progress share is split evenly. The paper export spreads its third
            // across its sketches, while the 3D and 2D exports each add their third in one step
            // after finishing.
            float perFormatPortion = p_TransformerPortion / 3.0f;

            if (p_IsCancelled())
            {
                return;
            }

            // export paper format dxf
            CreatePaperDxf(p_Item, p_MeasurementFile, p_OutputPath, p_Progress, perFormatPortion, p_IsCancelled);

            if (p_IsCancelled())
            {
                return;
            }

            // export 3D dxf
            Create3DDxf(p_Item, p_MeasurementFile, p_OutputPath);
            // The cast truncates. With a portion of 50, each format is worth 16.67, so these steps
            // add 16 each and the total can fall slightly short of the full portion.
            p_Progress.PercentCompleted += (int) perFormatPortion;

            if (p_IsCancelled())
            {
                return;
            }

            // export 2D dxf
            Create2DDxf(p_Item, p_MeasurementFile, p_OutputPath);
            p_Progress.PercentCompleted += (int) perFormatPortion;
        }

        #endregion


        /// <summary>
        /// Always uses horizontal orientation. Template texts are substituted before painting, but
        /// the scale text can only be filled after Create2DModels has computed the shared scale,
        /// hence the split into two substitution passes.
        /// </summary>
        private void CreatePaperDxf(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile, string p_OutputPath, CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled)
        {
            CPaperFormat paperFormat = CPaperFormat.GetFormat(EPaperOrientation.Horizontal);

            // use template for paper orientation
            String templateDxf = CPaperFormat.GetDxfTemplateName(paperFormat);
            // Template and fonts are looked up in a "popups" folder relative to the current
            // working directory, so the process must run from the folder that contains it.
            string fontPath = Path.Combine(".", "popups");
            DxfDocument dxf = new DxfDocument();
            dxf.Load(Path.Combine(fontPath, templateDxf));

            // substitute defined text
            SubstituteText(ref dxf, p_Item);

            // create 2d models
            float scale;
            Create2DModels(ref dxf, p_MeasurementFile, paperFormat, p_Progress, p_TransformerPortion, p_IsCancelled, out scale);

            // substitute once scale value has been determined
            SubstituteScale(ref dxf, scale);

            // write dxf file
            float paperWidth = paperFormat.PaperSize.Width;
            float paperHeight = paperFormat.PaperSize.Height;
            // The full paper size and its centre point are handed to Save. For a 420 by 297 sheet,
            // extMin becomes 210, 148.5.
            Vector2f paper = new Vector2f(paperWidth, paperHeight);
            Vector2f extMin = new Vector2f(paper.X / 2, paper.Y / 2);

            // The plain name is used for the paper sheet; the model exports append _3D and _2D, so
            // the three files never overwrite each other.
            string outName = Path.Combine(p_OutputPath, p_Item.DisplayName + ".dxf");
            dxf.Save(outName, DxfVersion.AutoCad12, new Vector2f(0, 0), paper, extMin);
        }

        /// <summary>
        /// Builds a fresh set of eight layers keyed by ELayer2d on each call. Each key is added
        /// once, so Add never meets a duplicate.
        /// </summary>
        private Dictionary<ELayer2d, Layer> Get2dLayers()
        {
            var layers = new Dictionary<ELayer2d, Layer>();
            var sketch = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_2D)) { Color = AciColor.Blue };
            var dimension = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_DIMENSION)) { Color = AciColor.Cyan };
            // The crossmark layer uses the same "point" postfix as the single point layer of the
            // model exports.
            var crossmark = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_POINT)) { Color = AciColor.Cyan };
            var pointId = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_POINT_ID)) { Color = AciColor.Red };
            var height = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_HEIGHT)) { Color = AciColor.Cyan };
            var hatching = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_HATCH)) { Color = AciColor.Green };
            var reference = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_REFERENCE)) { Color = AciColor.Cyan };
            var pointEntity = new Layer(String.Format("{0}_{1}", LAYER_PREFIX, LAYER_POSTFIX_POINT_ENTITY)) { Color = AciColor.Magenta };

            layers.Add(ELayer2d.Sketch, sketch);
            layers.Add(ELayer2d.Dimension, dimension);
            layers.Add(ELayer2d.Crossmark, crossmark);
            layers.Add(ELayer2d.PointId, pointId);
            layers.Add(ELayer2d.Height, height);
            layers.Add(ELayer2d.Hatching, hatching);
            layers.Add(ELayer2d.Reference, reference);
            layers.Add(ELayer2d.PointEntity, pointEntity);

            return layers;
        }

        /// <summary>
        /// TryGetValue leaves the result null for a missing key instead of throwing, unlike the
        /// indexer used in Create2DModels. Callers can therefore receive a null layer.
        /// </summary>
        protected Layer Get(Dictionary<ELayer2d, Layer> p_Layers, ELayer2d p_LayerType)
        {
            Layer ret;
            p_Layers.TryGetValue(p_LayerType, out ret);
            return ret;
        }

        /// <summary>
        /// Lays out every projection of the file on the sheet and paints each one into the document
        /// as separately inserted blocks. All blocks for one projection share one base point and
        /// the inverse of the shared scale. This keeps the sketch, dimensions and hatching aligned,
        /// and gives every projection the same paper scale.
        /// </summary>
        private void Create2DModels(ref DxfDocument p_DxfDocument, CMeasurementFile p_MeasurementFile, CPaperFormat p_PaperFormat, CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled, out float p_Scale)
        {
            _PaperFormat = p_PaperFormat;
            float margin = p_PaperFormat.GetMeasure(INNER_MARGIN);
            List<CPair<ITransformation3DTo2D, CMeasurement>> projections = p_MeasurementFile.GetProjectionItems();
            // Returns exactly one rectangle per projection, which GetMaxScale and the loop below
            // index by the same i.
            List<RectangleF> gridLayout = GetGridLayout(p_PaperFormat, projections.Count);

            float perSketchPortion = p_TransformerPortion;
            // With no projections the division is skipped; the loop does not run and the whole
            // portion is added at the end.
            if (projections.Count != 0)
            {
                perSketchPortion = p_TransformerPortion / projections.Count;
            }

            // Progress is set absolutely from this starting value rather than added to, so
            // rounding does not accumulate across sketches.
            float serialProgress = p_Progress.PercentCompleted;
            // Computed across all projections before any painting, because every sketch must use
            // the same scale and the title block shows only one.
            p_Scale = GetMaxScale(p_MeasurementFile, projections, gridLayout, margin);
            var layers = Get2dLayers();
            // Taken from the first projection only and reused for the entity points of every
            // sketch. Each sketch then keeps only those points that fall inside its own extent.
            IList<CMeasurement> measurementsToDraw0 = null;
            for (int i = 0; i < projections.Count; i++)
            {
                if (p_IsCancelled())
                {
                    break;
                }
                // Assigned before the extent check, so it is set even when the first projection is
                // skipped below.
                if (i == 0)
                {
                    CPair<ITransformation3DTo2D, CMeasurement> firstProjectionItem = projections[0];
                    measurementsToDraw0 = GetMeasurementsToDraw(p_MeasurementFile, firstProjectionItem);
                }
                var gridCell = gridLayout[i];
                var projectionItem = projections[i];

                CProjectedMeasurementCollection measurementsToDraw = GetMeasurementsToDraw(p_MeasurementFile, projectionItem);

                CDimension2D dim2d = measurementsToDraw.GetDimension2D(projectionItem.First, false);
                // A projection without a 2D extent gets no blocks, and its grid cell stays empty.
                if (dim2d == null)
                {
                    continue;
                }

                // The loop index makes block names unique within the document, for example "2D
                // projection 0" and "Dimensions 0".
                string id = i.ToString(CultureInfo.InvariantCulture);
                Block sketch = PaintSketch("2D projection " + id, layers[ELayer2d.Sketch], measurementsToDraw, projectionItem.First);
                sketch.BasePoint = GetBasePoint(gridCell, dim2d, p_Scale);

                // the adornment functions need to know about the x-section line so, if it's there, make sure they get it. 
                Paint2DSketchAdornments(ref sketch, layers, p_MeasurementFile, measurementsToDraw, projectionItem, dim2d, p_Scale);

                PaintSketchEntityPoints(ref sketch, layers[ELayer2d.PointEntity], measurementsToDraw0, projectionItem.First,
                    dim2d);

                // mounting block for projection scaling
                Insert sketchInsert = new Insert(sketch) { Scale = new Vector3f(1.0f / p_Scale, 1.0f / p_Scale, 1.0f / p_Scale) };
                p_DxfDocument.AddEntity(sketchInsert);

                Block dimensions = Paint2DDimensions("Dimensions " + id, layers, measurementsToDraw, p_Scale,
                    projectionItem.First);
                // Dimensions and gadgets copy the sketch's base point and scale so they overlay it
                // exactly.
                dimensions.BasePoint = sketch.BasePoint;
                Insert dimensionsInsert = new Insert(dimensions) { Scale = sketchInsert.Scale };
                p_DxfDocument.AddEntity(dimensionsInsert);

                // geometrical gadgets are e.g. hatching of areas or volumes
                var geometricalGadgetBlocks = PaintGadgets(layers, measurementsToDraw, p_Scale, projectionItem.First);
                foreach (Block geometricalGadgetBlock in geometricalGadgetBlocks)
                {
                    geometricalGadgetBlock.BasePoint = sketch.BasePoint;
                    Insert geometricalGadgetInsert = new Insert(geometricalGadgetBlock) { Scale = sketchInsert.Scale };
                    p_DxfDocument.AddEntity(geometricalGadgetInsert);
                }

                // After sketch i, progress stands at the start plus i portions. For example,
                // starting at 10 with three sketches of 10 each, it reads 10, 20 and 30, and the
                // last sketch is only counted at the final assignment, which gives 40.
                p_Progress.PercentCompleted = (int)(serialProgress + i * perSketchPortion);
            }

            p_Progress.PercentCompleted = (int)(serialProgress + p_TransformerPortion);
        }

        /// <summary>
        /// Adds a point entity for each non-deleted point, reference height or secure point whose
        /// projection lies inside the sketch extent. Reference heights and secure points are
        /// wrapped in a new CPoint from their model point; all other measurement types are ignored.
        /// </summary>
        private void PaintSketchEntityPoints(ref Block p_Sketch, Layer p_Layer, IEnumerable<CMeasurement> p_AllMeasurements, ITransformation3DTo2D p_Projection, CDimension2D p_Dim2D)
        {
            foreach (var measurement in p_AllMeasurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                CPoint pt = null;
                if (measurement is CPoint)
                {
                    pt = (CPoint)measurement;
                }
                else if (measurement is CReferenceHeight)
                {
                    pt = new CPoint(((CReferenceHeight)measurement).ModelPoint);
                }
                else if (measurement is CSecurePoint)
                {
                    pt = new CPoint(((CSecurePoint)measurement).ModelPoint);
                }

                if (pt != null && p_Dim2D.Contains(pt.ModelPoint.ToPoint2D(p_Projection)))
                {
                    p_Sketch.Entities.Add(Paint2D(p_Layer, pt, p_Projection));
                }
            }
        }

        /// <summary>
        /// Gets the measurements belonging to one projection. Second holds the cross-section
        /// measurement tied to the projection, or null when there is none.
        /// </summary>
        private CProjectedMeasurementCollection GetMeasurementsToDraw(CMeasurementFile p_MeasurementFile,
            CPair<ITransformation3DTo2D, CMeasurement> p_ProjectionItem)
        {
            var measurementsToDraw = p_MeasurementFile.GetProjectionMeasurements(p_ProjectionItem.First);

            // remove orphaned x-sections (it's the only type which can 'fall off' the stage during reproj)
            if (p_ProjectionItem.Second != null)
            {
                measurementsToDraw.RemoveOrphans(p_ProjectionItem.Second, p_MeasurementFile);
            }
            return measurementsToDraw;
        }

        /// <summary>
        /// Returns the scale of whichever projection needs the most reduction, so every projection
        /// fits its cell at one common scale. NormedScale receives the paper format factor as well.
        /// The result is 0 when no projection has an extent. Relies on _PaperFormat already being
        /// set.
        /// </summary>
        private float GetMaxScale(CMeasurementFile p_MeasurementFile, List<CPair<ITransformation3DTo2D, CMeasurement>> p_Projections, List<RectangleF> p_Rectangles, float p_Margin)
        {
            float maxScale = 0;
            for (int i = 0; i < p_Projections.Count; i++)
            {
                CPair<ITransformation3DTo2D, CMeasurement> projectionItem = p_Projections[i];
                RectangleF rect = p_Rectangles[i];
                CProjectedMeasurementCollection measurementsToDraw = GetMeasurementsToDraw(p_MeasurementFile, projectionItem);

                CDimension2D dim2d = measurementsToDraw.GetDimension2D(projectionItem.First, false);
                if (dim2d != null)
                {
                    // The scale is model extent per usable paper length, so a larger value means a
                    // stronger reduction.
                    float scale = GetScaleToFit(rect, dim2d, p_Margin);
                    scale = (float)CScalingHelper.NormedScale(scale, GetScalingFactor(_PaperFormat.Format));
                    maxScale = Math.Max(maxScale, scale);
                }
            }
            return maxScale;
        }

        private void Create3DDxf(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile, string p_OutputPath)
        {
            // Written in model coordinates with fixed, small extents regardless of the content's
            // real size.
            DxfDocument dxf = new DxfDocument();
            CreateModel(dxf, p_MeasurementFile, EModelType.Model3d);

            string outName = Path.Combine(p_OutputPath, p_Item.DisplayName + "_3D.dxf");
            dxf.Save(outName, DxfVersion.AutoCad12, new Vector2f(0, 0), new Vector2f(1, 1), new Vector2f(-1, 1));
        }

        private void Create2DDxf(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile, string p_OutputPath)
        {
            // Same as the 3D export, except that GetVector3f drops the height, flattening
            // everything onto the plane.
            DxfDocument dxf = new DxfDocument();
            CreateModel(dxf, p_MeasurementFile, EModelType.Model2d);

            string outName = Path.Combine(p_OutputPath, p_Item.DisplayName + "_2D.dxf");
            dxf.Save(outName, DxfVersion.AutoCad12, new Vector2f(0, 0), new Vector2f(1, 1), new Vector2f(-1, 1));
        }

        /// <summary>
        /// Paints the whole file in model coordinates in three passes: the sketch (point IDs,
        /// crossmarks, lines and subclass shapes), secure points on the reference layer, and entity
        /// points. Only the sketch layer name differs between the 2D and 3D variants.
        /// </summary>
        private void CreateModel(DxfDocument p_DxfDocument, CMeasurementFile p_MeasurementFile,
                                                EModelType p_Type)
        {
            var measurements = p_MeasurementFile.Measurements;

            // layer definition for sketch entities
            Layer layerSketch = (EModelType.Model3d == p_Type)
                                    ? new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_3D)) { Color = AciColor.Blue }
                                    : new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_2D)) { Color = AciColor.Blue };

            Layer layerSinglePoint = new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_POINT)) { Color = AciColor.Cyan };
            Layer layerPointId = new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_POINT_ID)) { Color = AciColor.Red };
            Layer layerPointEntity = new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_POINT_ENTITY)) { Color = AciColor.Magenta };
            Layer layerSurfaceScan = new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_SURFACESCAN)) { Color = AciColor.DarkGrey };

            PaintModelSketch(p_DxfDocument, layerSketch, layerSinglePoint, layerPointId, layerSurfaceScan, measurements, p_Type);

            // layer definition for reference and tolerances
            Layer layerReferences = new Layer(GetLayerName(LAYER_PREFIX, LAYER_POSTFIX_REFERENCE)) { Color = AciColor.Cyan };

            var entities = new List<IEntityObject>();
            // A scale of 1 is passed because the model files are drawn at real size; the secure
            // point icon is used at its localized model size.
            PaintSketchAdornments(entities, layerReferences, p_MeasurementFile, 1, p_Type);
            foreach (var entity in entities)
            {
                p_DxfDocument.AddEntity(entity);
            }

            // entity points
            PaintEntityPoints(ref p_DxfDocument, layerPointEntity, measurements, p_Type);
        }

        private string GetLayerName(string p_Prefix, string p_Postfix)
        {
            return String.Format("{0}_{1}", p_Prefix, p_Postfix);
        }

        /// <summary>
        /// Adds a plain point entity for every non-deleted measurement that implements IPoint. Its
        /// color is copied from the layer so the point keeps that color even outside a
        /// layer-colored context.
        /// </summary>
        private void PaintEntityPoints(ref DxfDocument p_DxfDocument, Layer p_LayerPointEntity, IEnumerable<CMeasurement> p_Measurements, EModelType p_ModelType)
        {
            foreach (var measurement in p_Measurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                var pt = measurement as IPoint;
                if (pt == null)
                {
                    continue;
                }

                // The model type decides whether the height becomes z or is set to 0.
                var locVector = GetVector3f(pt.ModelPoint, p_ModelType);
                var point = new Point(locVector) { Layer = p_LayerPointEntity, Color = p_LayerPointEntity.Color };

                p_DxfDocument.AddEntity(point);
            }
        }

        /// <summary>
        /// Multiplier that turns the internal scale into the number shown in the title block. A3
        /// uses 1000 and US tabloid uses the inch count of one metre. Any other format falls
        /// through to 1.
        /// </summary>
        private float GetScalingFactor(EPaperFormat p_PaperFormat)
        {
            float ret = 1;
            switch (p_PaperFormat)
            {
                case EPaperFormat.A3:
                    ret = 1000.0f;
                    break;
                case EPaperFormat.UsTabloid:
                    ret = (float)CUnitConverter.MeterToIn(1);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Replaces the scale token in every template text. On A3, a scale of 0.05 gives 0.05 ×
        /// 1000, and "F0" prints it as "50" with no decimals.
        /// </summary>
        private void SubstituteScale(ref DxfDocument p_Dxf, float p_Scale)
        {
            foreach (var text in p_Dxf.Texts)
            {
                if (text.Value.Contains(SUBST_SCALE))
                {
                    text.Value = text.Value.Replace(SUBST_SCALE, (p_Scale * GetScalingFactor(_PaperFormat.Format)).ToString("F0"));
                }
            }
        }

        /// <summary>
        /// Fills the numbered template placeholders "%%%1" to "%%%12" and sets each filled text's
        /// alignment for its slot. The loop runs downward because "%%%1" is a prefix of "%%%10" to
        /// "%%%12". Going upward would consume the start of those longer tokens and leave stray
        /// digits behind.
        /// </summary>
        private void SubstituteText(ref DxfDocument p_Dxf, CItemMeasurementFile p_Item)
        {
            for (int i = 12; i > 0; i--)
            {
                var searchVal = "%%%" + i.ToString(CultureInfo.InvariantCulture);
                foreach (var text in p_Dxf.Texts)
                {
                    // The pattern contains no regex metacharacters, so it matches the token
                    // literally. Matches are collected first, so changing the value inside the
                    // loop does not disturb the iteration.
                    var matches = Regex.Matches(text.Value, searchVal);
                    foreach (Match match in matches)
                    {
                        var substVal = GetSubstitution(i, p_Item);
                        // Replace removes every occurrence at once, so any later matches of the
                        // same slot find nothing left to replace.
                        text.Value = text.Value.Replace(match.Value, substVal);
                        text.Alignment = GetAlignment(i);
                    }
                }
            }
        }

        /// <summary>
        /// Slots 1–4 align right, 5–8 left, 9 and 10 centre, 11 left and 12 right. Any other number
        /// keeps BottomCenter.
        /// </summary>
        private TextAlignment GetAlignment(int p_SubstNo)
        {
            var ret = TextAlignment.BottomCenter;
            switch (p_SubstNo)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    ret = TextAlignment.BottomRight;
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    ret = TextAlignment.BottomLeft;
                    break;
                case 9:
                case 10:
                    ret = TextAlignment.BottomCenter;
                    break;
                case 11:
                    ret = TextAlignment.BottomLeft;
                    break;
                case 12:
                    ret = TextAlignment.BottomRight;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Maps a slot to its text. Slots 1–4 index the user free texts, so FreeText must hold at
        /// least four entries. Slots 5, 7 and 12 are localized by key, 6, 8 and 9 come from the
        /// item, and 11 is the localized date of TimeStampMin. Slot 10 returns the scale token for
        /// the later pass, and unknown slots return an empty string.
        /// </summary>
        private String GetSubstitution(int p_SubstNo, CItemMeasurementFile p_Item)
        {
            var substVal = string.Empty;
            switch (p_SubstNo)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    var texts = CConfiguration.Instance.UserSettings.FreeText;
                    substVal = texts[p_SubstNo - 1];
                    break;
                case 5:
                    substVal = CLocalization.Instance.GetLocalizedText("export.dxf.project");
                    break;
                case 6:
                    substVal = p_Item.Parent.Name;
                    break;
                case 7:
                    substVal = CLocalization.Instance.GetLocalizedText("export.dxf.measurement");
                    break;
                case 8:
                    substVal = p_Item.Name;
                    break;
                case 9:
                    substVal = p_Item.DisplayName;
                    break;
                case 10:
                    substVal = SUBST_SCALE;
                    break;
                case 11:
                    substVal = CLocalization.Instance.GetLocalizedDate(p_Item.TimeStampMin);
                    break;
                case 12:
                    substVal = CLocalization.Instance.GetLocalizedText("general.product_name");
                    break;
            }
            return substVal;
        }

        /// <summary>
        /// Base behaviour draws the file's secure points inside this projection's extent on the
        /// reference layer. Subclasses can override it to add more, with access to the projection
        /// item including its cross-section.
        /// </summary>
        protected virtual void Paint2DSketchAdornments(ref Block p_Sketch, Dictionary<ELayer2d, Layer> p_Layers, CMeasurementFile p_MeasurementFile, CProjectedMeasurementCollection p_ProjectedMeasurements,
                                                       CPair<ITransformation3DTo2D, CMeasurement> p_ProjectionItem, CDimension2D p_Dim2D, float p_Scale)
        {
            var securePoints = GetSecurePoints(p_MeasurementFile);
            // Get yields null when the reference layer is missing; the entities are then created
            // with a null layer.
            PaintSecurePoints(ref p_Sketch, Get(p_Layers, ELayer2d.Reference), securePoints, p_ProjectionItem.First, p_Dim2D, p_Scale);
        }

        /// <summary>
        /// Draws an X at every non-deleted CPoint of the projected collection into the sketch;
        /// other measurement types are skipped.
        /// </summary>
        protected void Paint2DPointCrossmarks(ref Block p_Sketch, Layer p_Layer, CProjectedMeasurementCollection p_ProjectedMeasurements, ITransformation3DTo2D p_Projection,
                                              float p_Scale)
        {
            foreach (CMeasurement meas in p_ProjectedMeasurements)
            {
                if (meas.Deleted || !(meas is CPoint))
                {
                    continue;
                }

                CPoint pt = (CPoint)meas;
                Paint2DCrossMark(ref p_Sketch, p_Layer, p_Projection, p_Scale, pt);
            }
        }

        /// <summary>
        /// Builds a block of two diagonals, each spanning p_Dimension, centred on the origin. Only
        /// the first call uses its arguments; later calls return the cached block unchanged.
        /// </summary>
        private Block Get3DCrossMark(Layer p_Layer, float p_Dimension)
        {
            if (_Crossmark3d == null)
            {
                float dim = p_Dimension / 2;
                _Crossmark3d = new Block("single_point") { Layer = p_Layer, BasePoint = new Vector3f(0, 0, 0) };
                _Crossmark3d.Entities.Add(new Line(new Vector3f(-dim, -dim, 0), new Vector3f(dim, dim, 0)));
                _Crossmark3d.Entities.Add(new Line(new Vector3f(-dim, dim, 0), new Vector3f(dim, -dim, 0)));
            }
            return _Crossmark3d;
        }

        /// <summary>
        /// Draws the X in model units inside the sketch block. Because the insert shrinks by
        /// 1/scale, each half-diagonal ends up as a quarter of the paper text height whatever the
        /// drawing scale.
        /// </summary>
        protected void Paint2DCrossMark(ref Block p_Sketch, Layer p_Layer, ITransformation3DTo2D p_Projection,
                                              float p_Scale, CPoint p_Point)
        {
            // draw crossmark according to model unit (in m)
            CPoint2D ptProj = p_Point.ModelPoint.ToPoint2D(p_Projection);

            // With a text height of 1.8 paper units, halfdiag is 0.45 × scale in model units and
            // therefore 0.45 on paper.
            double halfdiag = p_Scale * _PaperFormat.GetMeasure(TEXT_HEIGHT_MM) / 4;
            Line line1 = new Line(new Vector3f((float)(ptProj.X - halfdiag), (float)(ptProj.Y + halfdiag), 0), new Vector3f((float)(ptProj.X + halfdiag), (float)(ptProj.Y - halfdiag), 0)) { Layer = p_Layer };
            Line line2 = new Line(
                new Vector3f((float)(ptProj.X - halfdiag), (float)(ptProj.Y - halfdiag), 0),
                new Vector3f((float)(ptProj.X + halfdiag), (float)(ptProj.Y + halfdiag), 0)) { Layer = p_Layer };

            p_Sketch.Entities.Add(line1);
            p_Sketch.Entities.Add(line2);
        }

        /// <summary>
        /// Same sizing rule as the crossmark: the circle's radius is a quarter of the paper text
        /// height once the insert scale is applied.
        /// </summary>
        protected void Paint2DCircleMark(ref Block p_Sketch, Layer p_Layer, ITransformation3DTo2D p_Projection, float p_Scale, CPoint p_Point)
        {
            CPoint2D ptProj = p_Point.ModelPoint.ToPoint2D(p_Projection);

            float diagcircle = p_Scale * _PaperFormat.GetMeasure(TEXT_HEIGHT_MM) / 4;
            Circle circle = new Circle(new Vector3f((float)ptProj.X, (float)ptProj.Y, 0), diagcircle) { Layer = p_Layer };

            p_Sketch.Entities.Add(circle);
        }

        /// <summary>
        /// Model-file counterpart of Paint2DSketchAdornments. It collects entities into a list that
        /// CreateModel then adds to the document, and subclasses can override it to add their own.
        /// </summary>
        protected virtual void PaintSketchAdornments(IList<IEntityObject> p_Entities, Layer p_Layer, CMeasurementFile p_MeasurementFile, float p_Scale, EModelType p_Type)
        {
            var securePoints = GetSecurePoints(p_MeasurementFile);
            PaintSecurePoints(p_Entities, p_Layer, securePoints, p_Scale, p_Type);
        }

        /// <summary>
        /// Builds the "SP" icon block once and inserts it at every secure point that has a model
        /// point. Each insert gets a label whose height is a third of the icon width. Coordinates
        /// are localized distances, and the height is used only for the 3D model.
        /// </summary>
        private void PaintSecurePoints(IList<IEntityObject> p_Entities, Layer p_Layer, IEnumerable<CSecurePoint> p_SecurePoints, float p_Scale, EModelType p_Type)
        {
            float iconWidth;
            Block securePoint = GetSecurePoint(p_Layer, p_Scale, out iconWidth);

            foreach (var sp in p_SecurePoints)
            {
                if (sp.ModelPoint == null)
                {
                    continue;
                }
                float east = (float)CLocalization.Instance.Units.GetLocalizedValue(sp.ModelPoint.East, EResultValueType.eDistance);
                float north = (float)CLocalization.Instance.Units.GetLocalizedValue(sp.ModelPoint.North, EResultValueType.eDistance);
                float height = 0;
                if (EModelType.Model3d == p_Type)
                {
                    height = (float)CLocalization.Instance.Units.GetLocalizedValue(sp.ModelPoint.H, EResultValueType.eDistance);
                }

                Vector3f loc = new Vector3f(east, north, height);
                var spInsert = new Insert(securePoint, loc) { Layer = p_Layer };
                p_Entities.Add(spInsert);

                p_Entities.Add(GetSecurePointLabel(p_Layer, sp.GetMeasurementNumber(), loc, iconWidth, iconWidth / 3, p_Scale));
            }
        }

        /// <summary>
        /// The label is offset half an icon width right and down from the point, scaled like the
        /// icon, and starts from the baseline on the left.
        /// </summary>
        private Text GetSecurePointLabel(Layer p_Layer, string p_Label, Vector3f p_SecurePointLocation, float p_IconWidth,
                                                    float p_TextHeight, float p_Scale)
        {
            Vector3f offset = new Vector3f(p_IconWidth * p_Scale * 0.5f, -p_IconWidth * p_Scale * 0.5f, 0);
            Text spLabel = new Text(p_Label, p_SecurePointLocation + offset, p_TextHeight * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.BaselineLeft };
            return spLabel;
        }

        /// <summary>
        /// Walks the file's secure points with GetFirstMeasurement and GetNextMeasurement until
        /// null. Nothing is filtered here; the painting methods skip only points without a model
        /// point.
        /// </summary>
        private IEnumerable<CSecurePoint> GetSecurePoints(CMeasurementFile p_MeasurementFile)
        {
            List<CSecurePoint> ret = new List<CSecurePoint>();
            for (CSecurePoint sp = p_MeasurementFile.GetFirstMeasurement<CSecurePoint>(); sp != null;
                 sp = p_MeasurementFile.GetNextMeasurement<CSecurePoint>(sp))
            {
                ret.Add(sp);
            }
            return ret;
        }

        /// <summary>
        /// Paints secure points directly into the sketch, but only those whose projection lies
        /// inside the sketch extent. Icon sizes are in paper units and multiplied by the scale, so
        /// after the insert shrink they keep their paper size.
        /// </summary>
        private void PaintSecurePoints(ref Block p_Sketch, Layer p_Layer, IEnumerable<CSecurePoint> p_SecurePoints,
                                               ITransformation3DTo2D p_Projection, CDimension2D p_Dim2D, float p_Scale)
        {
            foreach (CSecurePoint sp in p_SecurePoints)
            {
                if (sp.ModelPoint == null)
                {
                    continue;
                }
                CPoint2D spProj = sp.ModelPoint.ToPoint2D(p_Projection);
                if (p_Dim2D.Contains(spProj))
                {
                    // For an icon of 5 units, the rectangle is 3.75 wide and 5 high, and the
                    // circle value is 0.9375. The arguments below pass width, icon and height into
                    // PaintSecurePoint's width, height and diameter parameters.
                    float icon = _PaperFormat.GetMeasure(5);
                    float width = icon * 3 / 4;
                    float height = width / 4;

                    Vector3f spLocation = new Vector3f((float)spProj.X, (float)spProj.Y, 0);

                    PaintSecurePoint(ref p_Sketch, p_Layer, p_Scale, spLocation, width, icon, height);

                    float textHeight = _PaperFormat.GetMeasure(TEXT_HEIGHT_MM);
                    PaintSecurePointId(ref p_Sketch, p_Layer, sp.GetMeasurementNumber(), spLocation, icon, textHeight, p_Scale);
                }
            }
        }

        /// <summary>
        /// Draws the same label as GetSecurePointLabel, placed half an icon right and down, but
        /// adds it to the sketch block instead of returning it.
        /// </summary>
        private void PaintSecurePointId(ref Block p_Sketch, Layer p_Layer, string p_Label, Vector3f p_SecurePointLocation, float p_IconWidth,
                                                    float p_TextHeight, float p_Scale)
        {
            Vector3f offset = new Vector3f(p_IconWidth * p_Scale * 0.5f, -p_IconWidth * p_Scale * 0.5f, 0);
            Text spLabel = new Text(p_Label, p_SecurePointLocation + offset, p_TextHeight * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.BaselineLeft };
            p_Sketch.Entities.Add(spLabel);
        }

        /// <summary>
        /// Builds the model-size icon block around the origin. With an icon width of 0.1, height is
        /// 0.075 and diameter 0.01875. iconTop reduces to -height/2, so the rectangle spans x
        /// ±0.0375 and y -0.0375 to 0.0625 before scaling.
        /// </summary>
        private Block GetSecurePoint(Layer p_Layer, float p_Scale, out float p_IconWidth)
        {
            p_IconWidth = (float)CLocalization.Instance.Units.GetLocalizedValue(SECURE_POINT_MARK_SIZE_3D, EResultValueType.eDistance);
            float width = p_IconWidth;
            float height = width * 3 / 4;
            float diameter = height / 4;

            Block ret = new Block("SP") { Layer = p_Layer };
            float iconTop = -0.5f * diameter - 0.5f * (height - diameter);
            float iconBottom = iconTop + p_IconWidth;
            Vector3f pt1 = new Vector3f(-0.5f * height, iconTop, 0) * p_Scale;
            Vector3f pt2 = new Vector3f(0.5f * height, iconTop, 0) * p_Scale;
            Vector3f pt3 = new Vector3f(0.5f * height, iconBottom, 0) * p_Scale;
            Vector3f pt4 = new Vector3f(-0.5f * height, iconBottom, 0) * p_Scale;

            var vertices = new List<Polyline3dVertex>
            {
                { new Polyline3dVertex(pt1) { Layer = p_Layer } },
                { new Polyline3dVertex(pt2) { Layer = p_Layer } },
                { new Polyline3dVertex(pt3) { Layer = p_Layer } },
                { new Polyline3dVertex(pt4) { Layer = p_Layer } }
            };

            Polyline3d pl = new Polyline3d(vertices, true) { Layer = p_Layer };

            ret.Entities.Add(pl);
            // netDxf's Circle takes a radius, so diameter × scale is used as the radius here.
            Circle circle = new Circle(new Vector3f(0, 0, 0), diameter * p_Scale) { Layer = p_Layer };
            ret.Entities.Add(circle);
            return ret;
        }

        private void PaintSecurePoint(ref Block p_Sketch, Layer p_Layer, float p_Scale, Vector3f p_SpLocation,
                                              float p_Width, float p_Height, float p_Diameter)
        {
            // iconTop simplifies to -p_Width/2. With width 3.75 and height 5, the rectangle runs
            // from -1.875 to 3.125 around the point, before being multiplied by the scale.
            float iconTop = -0.5f * p_Diameter - 0.5f * (p_Width - p_Diameter);
            float iconBottom = iconTop + p_Height;
            Vector3f pt1 = new Vector3f(-0.5f * p_Width, iconTop, 0) * p_Scale;
            Vector3f pt2 = new Vector3f(0.5f * p_Width, iconTop, 0) * p_Scale;
            Vector3f pt3 = new Vector3f(0.5f * p_Width, iconBottom, 0) * p_Scale;
            Vector3f pt4 = new Vector3f(-0.5f * p_Width, iconBottom, 0) * p_Scale;

            var vertices = new List<Polyline3dVertex> { new Polyline3dVertex(p_SpLocation + pt1), new Polyline3dVertex(p_SpLocation + pt2), new Polyline3dVertex(p_SpLocation + pt3), new Polyline3dVertex(p_SpLocation + pt4) };
            
            Polyline3d pl = new Polyline3d(vertices, true) { Layer = p_Layer };
            p_Sketch.Entities.Add(pl);

            // As in GetSecurePoint, the circle receives the diameter value as its radius.
            Circle circle = new Circle(p_SpLocation, p_Diameter * p_Scale) { Layer = p_Layer };
            p_Sketch.Entities.Add(circle);
        }

        /// <summary>
        /// Layout structure for p_ProjectionCount + 1 units (=projections + title page) 
        /// </summary>
        /// <param name="p_PaperFormat">The current paper format</param>
        /// <param name="p_ProjectionCount">The number of projections</param>
        protected List<RectangleF> GetGridLayout(CPaperFormat p_PaperFormat, int p_ProjectionCount)
        {
            // Uses a near-square grid of n+1 cells and reserves the first-row cell of the last
            // column. For 3 projections, 4 cells fit a 2×2 grid; column 1, row 0 is skipped, so
            // the projections go to (0,0), (0,1) and (1,1). With no projections, the single cell
            // is the reserved one and the list is empty.
            int items = p_ProjectionCount + 1;
            int columns = (int)Math.Ceiling(Math.Sqrt(items));
            int rows = (int)Math.Ceiling((double)items / (double)columns);

            List<RectangleF> rectangles = new List<RectangleF>();

            float left = p_PaperFormat.LeftBorderlineMargin;
            float top = p_PaperFormat.BorderlineMargin;
            float width = p_PaperFormat.PaperSize.Width - p_PaperFormat.LeftBorderlineMargin - p_PaperFormat.BorderlineMargin;
            float height = p_PaperFormat.PaperSize.Height - 2 * p_PaperFormat.BorderlineMargin;

            // Columns are the outer loop, so cells fill down a column before moving to the next.
            for (int col = 0; col < columns; col++)
            {
                for (int row = 0; row < rows; row++)
                {
                    if ((col == columns - 1) && (row == 0))
                    {
                        // skip last grid cell for footer line
                        continue;
                    }
                    // A grid always has at least n+1 cells, so after the skipped cell there are
                    // enough for every projection. This guard stops the list at exactly n.
                    if (rectangles.Count < p_ProjectionCount)
                    {
                        rectangles.Add(new RectangleF(left + col * (width / columns), top + row * (height / rows), width / columns, height / rows));
                        // note: sequence of grid items is from TOP left to BOTTOM right
                    }
                }
            }

            return rectangles;
        }

        /// <summary>
        /// Determines the insert point, ie. the lower left corner of the projection rectangle.
        /// </summary>
        private Vector3f GetBasePoint(RectangleF p_Rect, CDimension2D p_Dim2D, float p_Scale)
        {
            // The result centres the extent in the cell. Under the 1/scale insert, a model point p
            // lands at (p - base)/scale. For the extent centre this gives the rect position plus
            // half the rect size, which is the cell centre.
            Vector3f floatDim = new Vector3f((float)p_Dim2D.Left, (float)p_Dim2D.Bottom, 0);
            Vector3f baseInWorld = new Vector3f(p_Rect.X * p_Scale, p_Rect.Y * p_Scale, 0);
            Vector3f halfSize = new Vector3f((float)p_Dim2D.Width / 2, (float)p_Dim2D.Height / 2, 0);
            Vector3f halfRectSize = new Vector3f(p_Rect.Width / 2 * p_Scale, p_Rect.Height / 2 * p_Scale, 0);
            return floatDim - baseInWorld + halfSize - halfRectSize;
        }

        /// <summary>
        /// Scale needed on each axis to fit the extent inside the cell minus a margin on both
        /// sides. The tighter axis wins. For an extent of 20×10, a cell of 200×100 and a margin of
        /// 4, this gives max(20/192, 10/92) ≈ 0.109.
        /// </summary>
        private float GetScaleToFit(RectangleF p_Rect, CDimension2D p_Dim2D, float p_Margin)
        {
            double arX = p_Dim2D.Width / (p_Rect.Width - 2.0f * p_Margin);
            double arY = p_Dim2D.Height / (p_Rect.Height - 2.0f * p_Margin);
            return (float)Math.Max(arX, arY);
        }

        /// <summary>
        /// Labels a line with its projected distance in localized units, centred at the line's
        /// midpoint and rotated to follow the line. The offset keeps the length of a 45° vector of
        /// a quarter text height but turns with the line, so the text sits beside it rather than on
        /// it.
        /// </summary>
        private IEntityObject Paint2DDimension(Layer p_Layer, CLine p_Line, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            float height = _PaperFormat.GetMeasure(TEXT_HEIGHT_MM);
            double value = p_Line.GetProjectedDist(p_Projection);
            string strDist = CLocalization.Instance.Units.GetFormattedTextValue(value, EResultValueType.eDistance);

            CPoint2D spStartProj = p_Line.StartPoint.ModelPoint.ToPoint2D(p_Projection);
            CPoint2D spEndProj = p_Line.EndPoint.ModelPoint.ToPoint2D(p_Projection);

            double dx = spEndProj.X - spStartProj.X;
            double x = spStartProj.X + 0.5 * dx;
            double y = spStartProj.Y + 0.5 * (spEndProj.Y - spStartProj.Y);
            // Atan2 keeps the correct quadrant and handles vertical lines where dx is 0; the angle
            // is converted with CUnitConverter.RadToGrad for Rotation.
            double angle = Math.Atan2(spEndProj.Y - spStartProj.Y, dx);

            Vector3f offset = new Vector3f((height * p_Scale / 4), (height * p_Scale / 4), 0);
            double offLen = Math.Sqrt(offset.X * offset.X + offset.Y * offset.Y);

            offset.X = (float)(Math.Cos(Math.PI / 4 + angle) * offLen);
            offset.Y = (float)(Math.Sin(Math.PI / 4 + angle) * offLen);

            return new Text(strDist, new Vector3f((float)x, (float)y, 0) + offset, height * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.BottomCenter, Rotation = (float)CUnitConverter.RadToGrad(angle) };
        }

        /// <summary>
        /// Places the measurement number up and to the right of the projected point, a quarter text
        /// height away, anchored at its bottom left.
        /// </summary>
        private IEntityObject Paint2DPointId(Layer p_Layer, CPoint p_Point, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            CPoint2D ptProj = p_Point.ModelPoint.ToPoint2D(p_Projection);
            float height = _PaperFormat.GetMeasure(TEXT_HEIGHT_MM);
            Vector3f loc = new Vector3f((float)ptProj.X, (float)ptProj.Y, 0);
            Vector3f offset = new Vector3f((height * p_Scale / 4), (height * p_Scale / 4), 0);
            return new Text(p_Point.GetMeasurementNumber(), loc + offset, height * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.BottomLeft };
        }

        /// <summary>
        /// Height label for a point, placed down and to the right and anchored at its top left, so
        /// it does not overlap the point ID placed above.
        /// </summary>
        protected IEntityObject Paint2DDimension(Layer p_Layer, CPoint p_Point, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            float height = _PaperFormat.GetMeasure(TEXT_HEIGHT_MM);
            CPoint2D ptProj = p_Point.ModelPoint.ToPoint2D(p_Projection);
            Vector3f loc = new Vector3f((float)ptProj.X, (float)ptProj.Y, 0);
            Vector3f offset = new Vector3f((height * p_Scale / 4), -(height * p_Scale / 4), 0);
            string strVal = CLocalization.Instance.GetLocalizedReferenceHeight(p_Point.ModelPoint.H, true);
            return new Text(strVal, loc + offset, height * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.TopLeft };
        }

        /// <summary>
        /// Projects both end points into the sketch's model plane; no scale is applied, because the
        /// enclosing insert does the shrinking.
        /// </summary>
        private static Line Paint2D(Layer p_Layer, CLine p_Line, ITransformation3DTo2D p_Projection)
        {
            CPoint2D spStartProj = p_Line.StartPoint.ModelPoint.ToPoint2D(p_Projection);
            CPoint2D spEndProj = p_Line.EndPoint.ModelPoint.ToPoint2D(p_Projection);

            return new Line(new Vector3f((float)spStartProj.X, (float)spStartProj.Y, 0), new Vector3f((float)spEndProj.X, (float)spEndProj.Y, 0)) { Layer = p_Layer };
        }

        /// <summary>
        /// Returns one hatch block per non-deleted area or volume measurement; every other type is
        /// ignored.
        /// </summary>
        private IEnumerable<Block> PaintGadgets(Dictionary<ELayer2d, Layer> p_Layers,
            IEnumerable<CMeasurement> p_Measurements, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            var ret = new List<Block>();
            foreach (var measurement in p_Measurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                var av = measurement as CAreaVol;
                if (av != null)
                {
                    ret.Add(Paint2D(Get(p_Layers, ELayer2d.Hatching), av, p_Scale, p_Projection));
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the hatch spacing for areas or volumes from system settings and passes it through
        /// GetMeasure. Paint2D then multiplies it by the scale so the spacing stays constant on
        /// paper.
        /// </summary>
        private double GetHatchDistanceOnPaper(bool p_IsArea)
        {
            double hatchDistanceModelUnitsInM = p_IsArea
                                                    ? CConfiguration.Instance.SystemSettings.HatchDistanceArea
                                                    : CConfiguration.Instance.SystemSettings.HatchDistanceVolume;
            double hatchDistanceOnPaper = _PaperFormat.GetMeasure((float)hatchDistanceModelUnitsInM);
            return hatchDistanceOnPaper;
        }

        /// <summary>
        /// Treats a measurement as an area only when its height is exactly 0, otherwise as a
        /// volume. The block name is "area n" or "vol n" from the type-specific index. The block
        /// holds the hatch lines plus the index centred in the shape.
        /// </summary>
        private Block Paint2D(Layer p_Layer, CAreaVol p_AreaVol, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            bool isArea = p_AreaVol.Height == 0;

            int index = p_AreaVol.GetTypeSpecificIndex();
            string s = (isArea ? "area " : "vol ") + index.ToString(CultureInfo.InvariantCulture);

            double hatchDistanceOnPaper = GetHatchDistanceOnPaper(isArea);

            double hatchDistanceToApply = hatchDistanceOnPaper * p_Scale;
            Block blk = new Block(s);

            CPoint2D[] proj = p_AreaVol.GetProjectedVertices(p_Projection);
            // Closes the polygon by appending a copy of the first vertex when the last one
            // differs. The code below reads proj[1], so at least two vertices are required.
            if (!proj[0].Equals(proj[proj.Length - 1]))
            {
                var tmp = new CPoint2D[proj.Length + 1];
                proj.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = new CPoint2D(proj[0]);
                proj = tmp;
            }
            CPolygon2D poly = new CPolygon2D(proj);

            CVector2D dir = new CVector2D(proj[1].X - proj[0].X,
                                         (proj[1].Y - proj[0].Y));

            // Hatch lines run at 45° to the first edge, so their direction follows the shape
            // rather than the sheet.
            dir.Rotate(Math.PI / 4.0);

            CDimension2D bb = GetBoundingBox(p_AreaVol, p_Projection);

            var hatchLines = poly.GetHatchLines(bb, dir, hatchDistanceToApply);
            PaintHatchLines(blk, p_Layer, hatchLines);

            CPoint2D loc = p_AreaVol.GetCenter(p_Projection);
            Vector3f loc3 = new Vector3f((float)loc.X, (float)loc.Y, 0);
            blk.Entities.Add(new Text(index.ToString(CultureInfo.InvariantCulture), loc3, _PaperFormat.GetMeasure(TEXT_HEIGHT_MM) * p_Scale) { Layer = p_Layer, Alignment = TextAlignment.MiddleCenter });
            return blk;
        }

        /// <summary>
        /// Each hatch entry holds a start and an end point; both become one line on the given
        /// layer.
        /// </summary>
        private void PaintHatchLines(Block p_Hatching, Layer p_Layer, IList<CPoint2D[]> p_HatchLines)
        {
            for (int i = 0; i < p_HatchLines.Count; i++)
            {
                var lin = p_HatchLines[i];
                Line currLin = new Line(new Vector3f((float)lin[0].X, (float)lin[0].Y, 0),
                                        new Vector3f((float)lin[1].X, (float)lin[1].Y, 0)) { Layer = p_Layer };

                p_Hatching.Entities.Add(currLin);
            }
        }

        /// <summary>
        /// Widens the projected extent by 0.001 on every side, so a left of 2 and width of 5 become
        /// 1.999 and 5.002. This changes the object returned by GetDimension2D before handing it to
        /// GetHatchLines.
        /// </summary>
        private static CDimension2D GetBoundingBox(CAreaVol p_AreaVol, ITransformation3DTo2D p_Projection)
        {
            CDimension2D dim = p_AreaVol.GetDimension2D(p_Projection);
            dim.Left -= 0.001;
            dim.Width += 0.002;
            dim.Bottom -= 0.001;
            dim.Height += 0.002;
            return dim;
        }

        /// <summary>
        /// Uses the same coordinate rule as all model entities, via GetVector3f; the CTemporaryLine
        /// overload below behaves identically.
        /// </summary>
        protected Line Paint3D(Layer p_Layer, CLine p_Line, EModelType p_ModelType)
        {
            Vector3f sp = GetVector3f(p_Line.StartPoint, p_ModelType);
            Vector3f ep = GetVector3f(p_Line.EndPoint, p_ModelType);
            return new Line(sp, ep) { Layer = p_Layer };
        }

        protected Line Paint3D(Layer p_Layer, CTemporaryLine p_Line, EModelType p_ModelType)
        {
            Vector3f sp = GetVector3f(p_Line.StartPoint, p_ModelType);
            Vector3f ep = GetVector3f(p_Line.EndPoint, p_ModelType);
            return new Line(sp, ep) { Layer = p_Layer };
        }

        private Point Paint2D(Layer p_Layer, CPoint p_Point, ITransformation3DTo2D p_Projection)
        {
            CPoint2D ptProj = p_Point.ModelPoint.ToPoint2D(p_Projection);
            Vector3f ptVect = new Vector3f((float)ptProj.X, (float)ptProj.Y, 0);

            return new Point(ptVect) { Layer = p_Layer };
        }

        protected Vector3f GetVector3f(CPoint p_Point, EModelType p_ModelType)
        {
            return GetVector3f(p_Point.ModelPoint, p_ModelType);
        }

        /// <summary>
        /// Maps east to x and north to y, each converted to the localized distance unit. z carries
        /// the height only for the 3D model, so the 2D model lies flat at 0.
        /// </summary>
        protected Vector3f GetVector3f(CModelPoint p_Point, EModelType p_ModelType)
        {
            float east = (float)CLocalization.Instance.Units.GetLocalizedValue(p_Point.East, EResultValueType.eDistance);
            float north = (float)CLocalization.Instance.Units.GetLocalizedValue(p_Point.North, EResultValueType.eDistance);

            float height = 0.0f;
            if (EModelType.Model3d == p_ModelType)
            {
                height = (float)CLocalization.Instance.Units.GetLocalizedValue(p_Point.H, EResultValueType.eDistance);
            }
            return new Vector3f(east, north, height);
        }

        /// <summary>
        /// Places the shared crossmark block at the point at scale 1. The mark size comes from the
        /// localized SECURE_POINT_MARK_SIZE_3D, but only the first call actually sets it.
        /// </summary>
        private Insert Paint3DCrossmark(Layer p_Layer, CPoint p_Point, EModelType p_ModelType)
        {
            Vector3f loc = GetVector3f(p_Point, p_ModelType);
            float diameter = (float)CLocalization.Instance.Units.GetLocalizedValue(SECURE_POINT_MARK_SIZE_3D, EResultValueType.eDistance);
            var ins = new Insert(Get3DCrossMark(p_Layer, diameter)) { Layer = p_Layer, InsertionPoint = loc, Scale = new Vector3f(1, 1, 1) };
            return ins;
        }

        /// <summary>
        /// Writes the point's type-specific index at the point itself, using the mark size as the
        /// text height.
        /// </summary>
        private Text Paint3DPointId(Layer p_Layer, CPoint p_Point, EModelType p_Type)
        {
            Vector3f loc = GetVector3f(p_Point, p_Type);
            string strVal = p_Point.GetTypeSpecificIndexString();
            float size = (float)CLocalization.Instance.Units.GetLocalizedValue(SECURE_POINT_MARK_SIZE_3D, EResultValueType.eDistance);
            return new Text(strVal, loc, size) { Layer = p_Layer };
        }

        /// <summary>
        /// Fills one block with every measurement that IsExportMeasurement admits, painted in the
        /// projection plane.
        /// </summary>
        private Block PaintSketch(string p_BlockName, Layer p_Layer, IEnumerable<CMeasurement> p_ProjectedMeasurements, ITransformation3DTo2D p_Projection)
        {
            Block sketch = new Block(p_BlockName)
            {
                Layer = p_Layer
            };

            foreach (var measurement in p_ProjectedMeasurements)
            {
                if (!IsExportMeasurement(measurement))
                {
                    continue;
                }

                PaintMeasurement(ref sketch, p_Layer, measurement, p_Projection);
            }

            return sketch;
        }

        /// <summary>
        /// Points and lines are handled here. Anything else goes to Paint2DSketch, which the base
        /// filter never reaches because it admits only points and lines; an override of
        /// IsExportMeasurement must widen the filter first.
        /// </summary>
        private void PaintMeasurement(ref Block p_Block, Layer p_Layer, CMeasurement p_Measurement,
                                      ITransformation3DTo2D p_Projection)
        {
            if (p_Measurement is CPoint)
            {
                p_Block.Entities.Add(Paint2D(p_Layer, (CPoint)p_Measurement, p_Projection));
            }
            else if (p_Measurement is CLine)
            {
                p_Block.Entities.Add(Paint2D(p_Layer, (CLine)p_Measurement, p_Projection));
            }
            else
            {
                Paint2DSketch(ref p_Block, p_Layer, p_Measurement, p_Projection);
            }
        }

        protected virtual void Paint2DSketch(ref Block p_Block, Layer p_Layer, CMeasurement p_Measurement, ITransformation3DTo2D p_Projection)
        {
        }

        /// <summary>
        /// Adds a point ID for every exported point, plus a crossmark only when the collection
        /// reports it as a single point. Lines are added only if they have extent in the chosen
        /// model type. The last two branches hand measurements that are neither points nor lines to
        /// the hook, which requires a widened IsExportMeasurement to happen at all.
        /// </summary>
        private void PaintModelSketch(DxfDocument p_DxfDocument, Layer p_SketchLayer, Layer p_SinglePointLayer, Layer p_PointIdLayer, Layer p_SurfaceScanLayer, CMeasurementCollection p_Measurements, EModelType p_ModelType)
        {
            foreach (var measurement in p_Measurements)
            {
                if (!IsExportMeasurement(measurement))
                {
                    continue;
                }

                if (measurement is CPoint)
                {
                    var pt = (CPoint) measurement;
                    p_DxfDocument.AddEntity(Paint3DPointId(p_PointIdLayer, pt, p_ModelType));
                    if (p_Measurements.IsSinglePoint(pt))
                    {
                        p_DxfDocument.AddEntity(Paint3DCrossmark(p_SinglePointLayer, pt, p_ModelType));
                    }
                }
                else if (measurement is CLine)
                {
                    var line = (CLine) measurement;
                    if (HasExtent(line, p_ModelType))
                    {
                        p_DxfDocument.AddEntity(Paint3D(p_SketchLayer, line, p_ModelType));
                    }
                }
                else if (measurement is CProjectionSetOut)
                {
                    PaintModelSketch(p_DxfDocument, p_SurfaceScanLayer, measurement, p_ModelType, p_Measurements);
                }
                else
                {
                    PaintModelSketch(p_DxfDocument, p_SketchLayer, measurement, p_ModelType, p_Measurements);
                }
            }
        }

        /// <summary>
        /// Measures a line the way the model will show it: horizontally for 2D, along the slope for
        /// 3D. A vertical line therefore has no extent in 2D and is dropped. The threshold is
        /// 0.00001.
        /// </summary>
        private static bool HasExtent(CLine p_Line, EModelType p_ModelType)
        {
            double dist = p_ModelType == EModelType.Model2d ? p_Line.GetHorDist() : p_Line.GetSlopeDist();
            return dist > 0.00001;
        }

        protected virtual void PaintModelSketch(DxfDocument p_DxfDocument, Layer p_ModelLayer, CMeasurement p_Measurement, EModelType p_ModelType, CMeasurementCollection p_Measurements)
        {
        }

        /// <summary>
        /// Builds the label block for one projection. Every point gets its ID. Heights are added
        /// for unfolded or vertical-scan views, and otherwise only for the first point of a
        /// horizontal scan. Lines get their distance, and other types go to the per-measurement
        /// hook.
        /// </summary>
        protected virtual Block Paint2DDimensions(string p_BlockName, Dictionary<ELayer2d, Layer> p_Layers,
            CMeasurementCollection p_ProjectedMeasurements, float p_Scale, ITransformation3DTo2D p_Projection)
        {
            Block blk = new Block(p_BlockName) { Layer = Get(p_Layers, ELayer2d.Dimension) };
            foreach (var measurement in p_ProjectedMeasurements)
            {
                if (!IsExportMeasurement(measurement))
                {
                    continue;
                }

                if (measurement is CPoint)
                {
                    var pt = (CPoint)measurement;
                    blk.Entities.Add(Paint2DPointId(Get(p_Layers, ELayer2d.PointId), pt, p_Scale, p_Projection));
                    if (IsUnfoldViewOrVerticalScan(p_Projection) || IsFirstPointOfHorizontalScan(p_ProjectedMeasurements, p_Projection, pt))
                    {
                        blk.Entities.Add(Paint2DDimension(Get(p_Layers, ELayer2d.Height), pt, p_Scale, p_Projection));
                    }
                }
                else if (measurement is CLine)
                {
                    blk.Entities.Add(Paint2DDimension(Get(p_Layers, ELayer2d.Dimension), (CLine)measurement, p_Scale, p_Projection));
                }
                else
                {
                    Paint2DDimensions(ref blk, p_Layers, measurement, p_Scale, p_Projection);
                }
            }

            return blk;
        }

        /// <summary>
        /// True for every view that is not a ground view and not a plain CProjection.
        /// </summary>
        private static bool IsUnfoldViewOrVerticalScan(ITransformation3DTo2D p_Projection)
        {
            return !p_Projection.IsGroundView && !(p_Projection is CProjection);
        }

        /// <summary>
        /// Compares by reference against the collection's first CPoint, so only that exact instance
        /// qualifies, not an equal copy.
        /// </summary>
        private static bool IsFirstPointOfHorizontalScan(CMeasurementCollection p_ProjectedMeasurements, ITransformation3DTo2D p_Projection,
            CPoint p_Point)
        {
            return p_Projection.IsGroundView && p_Projection is CScanProjection &&
                   (object) p_Point == (object) p_ProjectedMeasurements.GetFirstMeasurement(typeof(CPoint));
        }

        /// <summary>
        /// Base filter admits non-deleted lines, and non-deleted points that have a model point;
        /// every other type is rejected, which keeps the fallback hooks idle unless this is
        /// overridden.
        /// </summary>
        protected virtual bool IsExportMeasurement(CMeasurement p_Measurement)
        {
            return (p_Measurement is CLine || (p_Measurement is CPoint && ((CPoint)p_Measurement).ModelPoint != null)) && !p_Measurement.Deleted;
        }

        protected virtual void Paint2DDimensions(ref Block p_Block, Dictionary<ELayer2d, Layer> p_Layers, CMeasurement p_Measurement, float p_Scale,
            ITransformation3DTo2D p_Projection)
        {
        }
    }
}
