/*
 * Writes a measurement file's exportable measurements as sectioned CSV for the projector
 * application. WriteMeasurements walks the collection in order and sends each measurement, by
 * type, to a block writer. Each block opens with a blank line, a localized title row and a
 * column-header row, and every data row starts with an empty first field. Loose lines and points
 * share one projector-measurement section: the newHeader flag reopens it only after another kind
 * of block has been written, so consecutive lines and points stay under one header. Progress
 * advances per measurement within the portion the caller grants this transformer.
 */
namespace CyleNor.ImportExport.Csv {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using CyleNor.Core.Configuration;
  using CyleNor.Core.Messaging;
  using CyleNor.GeoModel.Common;
  using CyleNor.GeoModel.Persistence;
  using CyleNor.Core.GeoMath;
  using CyleNor.Core.Localization;
  using CyleNor.ImportExport.Common;

  /// <summary>
  /// Transforms a application dependent MeasurementFile into csv format
  /// </summary>
  public class CCsvProjectorTransfomer : CCsvApplicationTransformer {

    /// <summary>
    /// Constructor set to coordinate system transformation
    /// </summary>
    /// <param name="p_Delimiter">Delimiter to use</param>
    /// <param name="p_FileEnding">The used file extension (=> .csv)</param>
    /// <param name="p_Encoding">The encoding to be used</param> 
    public CCsvProjectorTransfomer(char p_Delimiter, string p_FileEnding, Encoding p_Encoding)
    : base(p_Delimiter, p_FileEnding, p_Encoding) { }

    /// <summary>
    /// Whether the given measurement should be exported.
    /// </summary>
    /// <param name="p_Measurement">The measurement</param>
    /// <returns>TRUE if the measurement is to be exported</returns>
    protected override bool IsExportMeasurement(CMeasurement p_Measurement) {
      // The is checks also match subclasses of the listed types, and deleted measurements are
      // never exported.
      return  (p_Measurement is CLine || 
          p_Measurement is CPoint || 
          p_Measurement is CProjectionSurface || 
          p_Measurement is CProjectionSetOut || 
          p_Measurement is CAlignment ||
          p_Measurement is CMeasurementError ||
          p_Measurement is CStationing ||
          p_Measurement is CSecurePoint) && !p_Measurement.Deleted;
    }

    /// <summary>
    /// Writes the given measurements to the given writer
    /// </summary>
    /// <param name="p_Writer">The writer</param>
    /// <param name="p_MeasurementFile">The measurement file</param>
    /// <param name="p_SnapshotIdsAndPoints">The snapshot ids to measurement ids mapping table</param>
    /// <param name="p_Progress">The progress container</param>
    /// <param name="p_TransformerPortion">The portion that transformer may consume</param>
    /// <param name="p_IsCancelled">Callback if user cancelled the operation</param>
    protected override void WriteMeasurements(CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile, Dictionary<string, string> p_SnapshotIdsAndPoints, 
      CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled) {
      // Holds the type of the previous measurement in the collection, whether it was exported or
      // not; only the secure-point branch reads it.
      Type prevType = null;
      // Starts true so the first loose line or point writes the section header.
      bool newHeader = true;
      CMeasurementCollection measurements = p_MeasurementFile.Measurements;
      // Each measurement advances progress by an equal share of the portion, so a portion of 40
      // over 8 measurements gives 5 each; an empty collection keeps the whole portion and avoids
      // dividing by zero.
      float measIncr = p_TransformerPortion;
      if (measurements.Count != 0) {
        measIncr = p_TransformerPortion / measurements.Count;
      }
      // Progress is offset from the value already reached by earlier steps.
      int baseProgress = p_Progress.PercentCompleted;
      int count = 0;

      foreach (CMeasurement meas in measurements) {
        // Cancelling stops the loop, but the final progress update after it still runs.
        if (p_IsCancelled()) {
          break;
        }
        Type type = meas.GetType();
        if (IsExportMeasurement(meas)) {
          if (meas is CLine) {
            // Lines that belong to a surface are written inside that surface's block instead.
            if (!measurements.IsUsedInSurface(meas)) {
              WriteProjectorMeasurementItem(p_Writer, (CLine)meas, measurements, p_SnapshotIdsAndPoints, newHeader);
              newHeader = false;
            }
          } else if (meas is CPoint) {
            //only "free" points are to be exported, the rest is contained inside their connected lines, surfaces or set-outs
            if (!measurements.IsUsedInSetOut(meas)) {
              CPoint point = (CPoint)meas;
              // A point that is an endpoint of some line appears in that line's row, so only
              // points that are never endpoints and not part of a surface get their own row.
              bool neverEndpoint = p_MeasurementFile.Measurements.IsNeverEndpoint(point);
              if (neverEndpoint && !p_MeasurementFile.Measurements.IsUsedInSurface(point)) {
                WriteProjectorMeasurementItem(p_Writer, point, measurements, p_SnapshotIdsAndPoints, newHeader);
                newHeader = false;
              }
            }
          } else if (meas is CProjectionSurface) {
            WriteProjectionSurfaceBlock(p_Writer, (CProjectionSurface)meas, measurements, p_SnapshotIdsAndPoints);
            // After any other block, the next loose line or point must repeat the
            // projector-measurement header because the columns differ.
            newHeader = true;
          } else if (meas is CProjectionSetOut) {
            CProjectionSetOut setOut = (CProjectionSetOut)meas;
            // A set-out without targeted points writes nothing and leaves the header state
            // unchanged.
            if (setOut.TargetedPoints.Count > 0) {
              WriteProjectionSetOutBlock(p_Writer, setOut, measurements, p_SnapshotIdsAndPoints);
              newHeader = true;
            }
          } else if (meas is CAlignment) {
            CAlignment alig = (CAlignment)meas;
            // Only grid and imported point-cloud alignments write a block; other cloud types write
            // nothing but still force a new header below.
            if (alig.PointCloud is CGrid) {
              WriteGridDefinitionBlock(p_Writer, (CGrid)alig.PointCloud);
            } else if (alig.PointCloud is CImportedPointCloud) {
              WriteDxfFileImportBlock(p_Writer, (CImportedPointCloud)alig.PointCloud);
            }
            newHeader = true;
          } else if (meas is CMeasurementError) {
            WriteErrorItem(p_Writer, (CMeasurementError)meas);
            newHeader = true;
          } else if (meas is CStationing) {
            CStationing stationing = (CStationing)meas;
            WriteStationingBlock(p_Writer, stationing);
            // The stationing block is followed by the old and new sensor positions.
            WriteSensorPositionBlock(p_Writer, stationing.OldSensorLocation, stationing.NewSensorLocation);
            newHeader = true;
          } else if (meas is CSecurePoint) {
            // For an exact CSecurePoint, a header is requested only when the previous measurement
            // in the collection was not a secure point, so a run of secure points shares one
            // header; because prevType also counts skipped measurements, a deleted item in between
            // starts a new header.
            newHeader = type != prevType && !(prevType == typeof(CSecurePoint));
            CSecurePoint secPoint = (CSecurePoint)meas;
            WriteSecurePointItem(p_Writer, secPoint, newHeader);
            // Set back to true so a following line or point reopens its own section.
            newHeader = true;
          }
        }
        prevType = type;
        // The pre-increment counts the current measurement: with base 20 and 5 per measurement,
        // the third one sets 35.
        p_Progress.PercentCompleted = baseProgress + (int)(++count * measIncr);
      }
      // Snaps to the end of the portion, covering truncation by the int casts and an early cancel.
      p_Progress.PercentCompleted = baseProgress + (int)p_TransformerPortion;
    }

    #region WriteProjectionSetOutBlock
    private void WriteProjectionSetOutBlock(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints) {
      WriteProjectionSetOutHeader(p_Writer);
      // The reference point's own row shows zero column and row distances, because the targeted
      // points are measured from it.
      p_Writer.WriteLine(string.Empty, p_ProjectionSetOut.Alignment.ReferencePoint.GetShortId(), string.Empty, "0", "0");
      WriteProjectionSetOutValues(p_Writer, p_ProjectionSetOut, p_Measurements, p_SnapshotIdsAndPoints);
    }

    private void WriteProjectionSetOutHeader(CCsvWriter p_Writer) {
      p_Writer.WriteLine(string.Empty);
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.projection_set_out"));
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.projection_set_out.ref_point"), CLocalization.Instance.GetLocalizedText("export.text.projection_set_out.measured_point"),
        GetLocalizedHeaderItem("export.text.projection_set_out.column_distance", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projection_set_out.row_distance", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projection_set_out.deviation_on_plane", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projection_set_out.deviation_from_plane", EResultValueType.eDistance),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
        CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.photo"),
        CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.compensator"));
    }

    private void WriteProjectionSetOutValues(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut, 
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints) {

      foreach (CProjectionSetOutItem item in p_ProjectionSetOut.TargetedPoints) {
        WriteProjectionSetOutItem(p_Writer, p_ProjectionSetOut, item, p_Measurements, p_SnapshotIdsAndPoints);
      }
    }

    private void WriteProjectionSetOutItem(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut, 
      CProjectionSetOutItem p_Item, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints) {
      // Two empty fields fill the leading column and the reference-point column, so the next value
      // lands under the measured-point header.
      p_Writer.Write(string.Empty, string.Empty);
      CProjection proj = p_ProjectionSetOut.Alignment.ProjectionSurface.Projection;
      CPoint referencePoint = p_ProjectionSetOut.Alignment.ReferencePoint;
      // Projects the reference point onto the surface's plane; the vector from there to the
      // targeted point gives the column distance (X) and the row distance (Y).
      CPoint2D refPointOnPlane = proj.Transform(referencePoint.ModelPoint);
      CVector2D refPlaneVector = new CVector2D(refPointOnPlane, p_Item.TargetedPoint);
      if (!string.IsNullOrEmpty(p_Item.MeasuredPointId)) {
        CPoint measuredPoint = (CPoint)p_Measurements.Find(p_Item.MeasuredPointId);
        double devOnPlane;
        double devFromPlane;
        // Deviations on and from the plane are computed for this item against the set-out's
        // alignment.
        p_Item.GetDeviation(p_ProjectionSetOut.Alignment, p_Measurements, out devOnPlane, out devFromPlane);

        p_Writer.Write(measuredPoint.GetShortId());
        WriteSingleResult(p_Writer, refPlaneVector.X, EResultValueType.eDistance);
        WriteSingleResult(p_Writer, refPlaneVector.Y, EResultValueType.eDistance);
        WriteSingleResult(p_Writer, devOnPlane, EResultValueType.eDistance);
        WriteSingleResult(p_Writer, devFromPlane, EResultValueType.eDistance);
        WriteMeasurementKind(p_Writer, measuredPoint.MeasurementKind, measuredPoint.Offset);
        WritePhoto(p_Writer, measuredPoint, p_SnapshotIdsAndPoints);
        WriteCompensator(p_Writer, measuredPoint);
      } else {
        // An unmeasured target gets a dash instead of a point id and only its planned distances,
        // and the row is closed with empty fields.
        p_Writer.Write("-");
        WriteSingleResult(p_Writer, refPlaneVector.X, EResultValueType.eDistance);
        WriteSingleResult(p_Writer, refPlaneVector.Y, EResultValueType.eDistance);
        p_Writer.WriteLine(string.Empty, string.Empty, string.Empty, string.Empty);
      }
    }
    #endregion

    #region WriteProjectionSurfaceBlock
    private void WriteProjectionSurfaceBlock(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints) {
      // Writes the header, then one row per border line, then a summary row with the surface index
      // and plane slope.
      WriteProjectionSurfaceHeader(p_Writer);
      WriteProjectionSurfaceValues(p_Writer, p_ProjectionSurface, p_Measurements, p_SnapshotIdsAndPoints);
      WriteProjectionSurfaceSummary(p_Writer, p_ProjectionSurface);
    }

    private void WriteProjectionSurfaceHeader(CCsvWriter p_Writer) {
      p_Writer.WriteLine(string.Empty);
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.projection_surface"));
      // Uses the same column header as loose projector measurements, so both sections share one
      // layout.
      WriteProjectorMeasurementHeader(p_Writer);
    }

    private void WriteProjectorMeasurementHeader(CCsvWriter p_Writer) {
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.line_start_pt"),
        CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.line_end_pt"),
        GetLocalizedHeaderItem("export.text.projector_measurement.angle_left", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.projector_measurement.angle_right", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.projector_measurement.d_hor", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projector_measurement.d_slope", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projector_measurement.h_diff", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.projector_measurement.slope", EUnitSlope.DEG_MIN_SEC),
        GetLocalizedHeaderItem("export.text.projector_measurement.slope", EUnitSlope.PERCENT),
        GetLocalizedHeaderItem("export.text.projector_measurement.slope", EUnitSlope.ONE_TO_N),
        CLocalization.Instance.GetLocalizedText("export.text.projection_surface.surface_id"),
        GetLocalizedHeaderItem("export.text.projection_surface.surface_slope", EResultValueType.eSlope),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
        CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.photo"),
        CLocalization.Instance.GetLocalizedText("export.text.projector_measurement.compensator"));
    }

    private void WriteProjectionSurfaceValues(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints) {
      foreach (CLine line in p_ProjectionSurface.BorderLines) {
        // Two pad fields leave the surface id and surface slope columns empty on each border-line
        // row; those values appear only on the summary row.
        WriteProjectorMeasurement(p_Writer, line, p_Measurements, p_SnapshotIdsAndPoints, 2);
      }
    }

    private void WriteProjectionSurfaceSummary(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface) {
      // Eleven empty fields skip the leading column, the two point ids and the eight result
      // columns, which puts the index under surface id and the slope under surface slope.
      p_Writer.Write(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty, p_ProjectionSurface.GetTypeSpecificIndex());
      WriteSingleResult(p_Writer, p_ProjectionSurface.GetPlaneSlope(), EResultValueType.eSlope);
      p_Writer.WriteLine(string.Empty, string.Empty);
    }
    #endregion

    #region WriteDxfFileImportBlock
    private void WriteDxfFileImportBlock(CCsvWriter p_Writer, CImportedPointCloud p_ImportedPointCloud) {
      WriteDxfFileImportHeader(p_Writer);
      // Writes the file name, width, height and point count under the import header.
      WriteDxfFileImportValues(p_Writer, p_ImportedPointCloud, p_ImportedPointCloud.GetDimension());
    }

    private void WriteDxfFileImportHeader(CCsvWriter p_Writer) {
      p_Writer.WriteLine(string.Empty);
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.dxf_file_import"));
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.dxf_file_import.filename"), 
        CLocalization.Instance.GetLocalizedText("export.text.dxf_file_import.width"), 
        CLocalization.Instance.GetLocalizedText("export.text.dxf_file_import.height"), 
        CLocalization.Instance.GetLocalizedText("export.text.dxf_file_import.points"));
    }

    private void WriteDxfFileImportValues(CCsvWriter p_Writer, CImportedPointCloud p_ImportedPointCloud, CDimension2D p_Dimension) {
      // Only the file-name part of the stored path is written.
      p_Writer.Write(string.Empty, Path.GetFileName(p_ImportedPointCloud.FileName));
      WriteSingleResult(p_Writer, p_Dimension.Width, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Dimension.Height, EResultValueType.eDistance);
      // The point count ends the row.
      p_Writer.WriteLine(p_ImportedPointCloud.GetCloudPoints().Count);
    }
    #endregion

    #region WriteGridDefinitionBlock
    private void WriteGridDefinitionBlock(CCsvWriter p_Writer, CGrid p_Grid) {
      WriteGridDefinitionHeader(p_Writer);
      WriteGridDefinitionValues(p_Writer, p_Grid);
    }

    private void WriteGridDefinitionHeader(CCsvWriter p_Writer) {
      p_Writer.WriteLine(string.Empty);
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.grid_definition"));
      p_Writer.WriteLine(string.Empty, 
        CLocalization.Instance.GetLocalizedText("export.text.grid_definition.dx"), CLocalization.Instance.GetLocalizedText("export.text.grid_definition.dy"), 
        CLocalization.Instance.GetLocalizedText("export.text.grid_definition.shift_x"), CLocalization.Instance.GetLocalizedText("export.text.grid_definition.shift_y"));
    }

    private void WriteGridDefinitionValues(CCsvWriter p_Writer, CGrid p_Grid) {
      // The empty leading field keeps dx, dy, shift x and shift y aligned under their headers.
      p_Writer.Write(string.Empty);
      WriteSingleResult(p_Writer, p_Grid.Dx, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Dy, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Shiftx, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Shifty, EResultValueType.eDistance);
      p_Writer.WriteLine(string.Empty);
    }
    #endregion

    #region projector Measurements
    private void WriteProjectorMeasurementItem(CCsvWriter p_Writer, CLine p_Line,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, bool p_NewHeader) {
      if (p_NewHeader) {
        WriteProjectorMeasurementHeader(p_Writer, true);
      }
      WriteProjectorMeasurement(p_Writer, p_Line, p_Measurements, p_SnapshotIdsAndPoints, 2);
    }

    private void WriteProjectorMeasurementItem(CCsvWriter p_Writer, CPoint p_Point,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, bool p_NewHeader) {
      if (p_NewHeader) {
        WriteProjectorMeasurementHeader(p_Writer, true);
      }
      // A point row pads ten fields where a line row has eight results plus two surface columns.
      WriteProjectorMeasurement(p_Writer, p_Point, p_Measurements, p_SnapshotIdsAndPoints, 10);
    }

    /// <summary>
    /// Adds the blank separator line and the section title in front of the shared column header
    /// that surface blocks also use.
    /// </summary>
    private void WriteProjectorMeasurementHeader(CCsvWriter p_Writer, bool p_NewHeader) {
      p_Writer.WriteLine(string.Empty);
      p_Writer.WriteLine(string.Empty, CLocalization.Instance.GetLocalizedText("export.text.projector_measurement"));
      WriteProjectorMeasurementHeader(p_Writer);
    }

    private void WriteProjectorMeasurement(CCsvWriter p_Writer, CLine p_Line,
      CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, int p_FieldsToPad) {
      // Results come from the default ground-view transformation and are picked out by key below;
      // the three SLOPE writes show the same result in degrees, percent and 1:n.
      List<CResult> results = p_Line.GetResults(p_Measurements, CTransformationToGroundView.Default);
      p_Writer.Write(string.Empty);

      CPoint startPoint = p_Line.StartPoint;
      CPoint endPoint = p_Line.EndPoint;

      p_Writer.Write(startPoint.GetShortId());
      p_Writer.Write(endPoint.GetShortId());
      WriteSingleResult(p_Writer, results, "ANGLELEFT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "ANGLERIGHT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.DEG_MIN_SEC);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.ONE_TO_N);
      // Callers pass 2 here, leaving the surface id and surface slope columns empty.
      PadFields(p_Writer, p_FieldsToPad);
      // Targeting kind and photo come from the line's end point, while the compensator value comes
      // from the line itself.
      WriteMeasurementKind(p_Writer, endPoint.MeasurementKind, endPoint.Offset);
      WritePhoto(p_Writer, p_Line.EndPoint, p_SnapshotIdsAndPoints);
      WriteCompensator(p_Writer, p_Line);
    }

    /// <summary>
    /// Writes the given number of empty fields; zero or a negative count writes none.
    /// </summary>
    private void PadFields(CCsvWriter p_Writer, int p_FieldsToPad) {
      for (int i = 0; i < p_FieldsToPad; i++) {
        p_Writer.Write(string.Empty);
      }
    }

    private void WriteProjectorMeasurement(CCsvWriter p_Writer, CPoint p_Point,
      IList<CMeasurement> p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, int p_FieldsToPad) {
      // The point id goes in the end-point column after empty leading and start-point fields; with
      // 10 pads, targeting becomes field 14 (3 + 10 + 1), the same position as in a line row (3 +
      // 8 + 2 + 1).
      p_Writer.Write(string.Empty, string.Empty, p_Point.GetShortId());
      PadFields(p_Writer, p_FieldsToPad);
      WriteMeasurementKind(p_Writer, p_Point.MeasurementKind, p_Point.Offset);
      WritePhoto(p_Writer, p_Point, p_SnapshotIdsAndPoints);
      WriteCompensator(p_Writer, p_Point);
    }
    #endregion
  }
}
