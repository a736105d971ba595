/*
 * Writes a measurement file as CSV made of separate blocks: a sensor-position block first, then,
 * in collection order, room-measurement rows for free lines and points, plus dedicated blocks for
 * scans, height references, stationings, secure points, errors and projection set-outs.
 * WriteMeasurements drives the walk and carries a newHeader flag from one iteration to the next,
 * so consecutive lines and points share one title and header, while most blocks set the flag again
 * and make the next line or point reopen a room-measurement section. Each block writes a blank
 * line, a title, a header row and value rows, and every row starts with an empty cell. Value and
 * summary rows pad with empty cells so each value lands under its heading. Lines and points that
 * belong to a scan, surface scan or set-out appear only inside that block.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using log4net;
using LumenWorks.Framework.IO.Csv;

namespace CyleNor.ImportExport.Csv
{
  /// <summary>
  /// Defines a CSV transformer for scan data
  /// </summary>
  public class CCsvRoomScanTransformer : CCsvApplicationTransformer
  {

    #region Constructors

    /// <summary>
    /// Creates a new instance of a CSV scan transformer.
    /// </summary>
    /// <param name="p_Delimiter">The separator character to use for delimiting individual values in the CSV file.</param>
    /// <param name="p_FileEnding">The filename extension for the CSV files.</param>
    /// <param name="p_Encoding">The file encoding.</param>
    public CCsvRoomScanTransformer(char p_Delimiter, string p_FileEnding, System.Text.Encoding p_Encoding)
      : base(p_Delimiter, p_FileEnding, p_Encoding)
    {

    }

    #endregion

    #region Methods

    #region Measurements

    /// <summary>
    /// Accepts only the eight listed types, and only when the measurement is not deleted;
    /// WriteMeasurements gives no row to anything else it meets, though circles are still read
    /// separately by WriteCircleDiameter.
    /// </summary>
    protected override bool IsExportMeasurement(CMeasurement p_Measurement)
    {
      return (p_Measurement is CLine 
            || p_Measurement is CPoint 
            || p_Measurement is CMeasurementError 
            || p_Measurement is CReferenceHeight 
            || p_Measurement is CScan 
            || p_Measurement is CStationing 
            || p_Measurement is CProjectionSetOut 
            || p_Measurement is CSecurePoint) && !p_Measurement.Deleted;
    }

    /// <summary>
    /// Walks the collection once in its stored order and picks a writer per type. Progress is
    /// reported as an absolute percentage: this transformer owns p_TransformerPortion percent,
    /// starting from whatever value p_Progress already holds.
    /// </summary>
    protected override void WriteMeasurements(CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile, Dictionary<String, String> p_SnapshotIdsAndPoints, 
      CObservedProgress p_Progress, float p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled)
    {
      // Written before any measurement, so the output opens with the current sensor location even
      // when the collection is empty or cancellation comes at once.
      WriteSensorPositionBlock(p_Writer, p_MeasurementFile.CurrentSensorLocation);
      // Runtime type of the previous collection item, updated for every item including skipped and
      // deleted ones; only the secure-point branch reads it.
      Type lastMeasurementType = null;
      // Starts true so that the first free line or point writes a room-measurement title and
      // header.
      bool newHeader = true;
      CMeasurementCollection measurements = p_MeasurementFile.Measurements;
      // With no measurements the division is skipped, which avoids a division by zero; the loop
      // then never runs and the final assignment after it still adds the whole portion.
      float partPerMeasurement = p_TransformerPortion;
      if(measurements.Count != 0)
      {
        // For example a portion of 40 over 8 measurements gives 5 percent per item.
        partPerMeasurement = p_TransformerPortion / measurements.Count;
      }

      // Baseline for the absolute progress values set below.
      int startProgress = p_Progress.PercentCompleted;
      int currentCount = 0;

      foreach(CMeasurement measurement in measurements)
      {
        // Checked before each item; on cancel the rows already written stay in the output and the
        // progress is still pushed to the end of the portion after the loop.
        if(p_IsCancelled())
        {
          break;
        }

        Type currentMeasurementType = measurement.GetType();

        if(IsExportMeasurement(measurement))
        {
          if (measurement is CLine)
          {
            // A line that belongs to a scan, surface scan or set-out is written inside that block
            // instead, so it is left out here to avoid a duplicate row.
            if (!measurements.IsUsedInScan(measurement) && !measurements.IsUsedInSurfaceScan(measurement) && !measurements.IsUsedInSetOut(measurement))
            {
              WriteRoomMeasurementItem(p_Writer, (CLine)measurement, measurements, p_SnapshotIdsAndPoints, newHeader);
              newHeader = false;
            }
          }
          else if (measurement is CPoint)
          {
            CPoint point = (CPoint)measurement;
            // A point that ends some line is already shown as that line's end point, so only
            // points that never end a line get a row of their own.
            bool neverEndPoint = p_MeasurementFile.Measurements.IsNeverEndpoint(point);
            if (!measurements.IsUsedInScan(measurement) && neverEndPoint && !measurements.IsUsedInSurfaceScan(measurement) && !measurements.IsUsedInSetOut(measurement))
            {
              WriteRoomMeasurementItem(p_Writer, (CPoint)point, measurements, p_SnapshotIdsAndPoints, newHeader);
              newHeader = false;
            }
          }
          else if (measurement is CMeasurementError)
          {
            // Errors inside a scan are skipped. Writing an error also clears the flag, so a
            // following line or point continues under the current header instead of opening a new
            // one.
            if (!measurements.IsUsedInScan(measurement))
            {
              WriteErrorItem(p_Writer, (CMeasurementError)measurement);
              newHeader = false;
            }
          }
          else if (measurement is CReferenceHeight)
          {
            // A height reference is a block of its own, so the flag is set and the next line or
            // point starts a fresh room-measurement section.
            WriteHeightReferenceBlock(p_Writer, (CReferenceHeight)measurement, measurements);
            newHeader = true;
          }
          else if (measurement is CScan)
          {
            // WriteScanBlock writes its own title and header whatever the flag holds.
            WriteScanBlock(p_Writer, (CScan)measurement, measurements);
            /* A specific scan header is written for data rows, so don't write the common one again. */
            newHeader = true;
          }
          else if (measurement is CStationing)
          {
            CStationing stationing = (CStationing)measurement;
            // The stationing block is followed by the sensor change it causes, old and new
            // location, before any later measurement row.
            WriteStationingBlock(p_Writer, stationing);
            WriteSensorPositionBlock(p_Writer, stationing.OldSensorLocation, stationing.NewSensorLocation);
            newHeader = true;
          }
          else if (measurement is CSecurePoint)
          {
            // A header is requested only when the previous item was not a secure point. For
            // example after a line, a secure point gets a header, and a second secure point right
            // after it does not; a deleted item between them is still recorded as the last type
            // and forces a new header.
            newHeader = currentMeasurementType != lastMeasurementType && lastMeasurementType != typeof(CSecurePoint);
            CSecurePoint securePoint = (CSecurePoint)measurement;
            WriteSecurePointItem(p_Writer, securePoint, newHeader);
            // Set after the secure point so that a following line or point opens a new
            // room-measurement section.
            newHeader = true;
          }
          else if (measurement is CProjectionSetOut)
          {
            CProjectionSetOut projectionSetOut = (CProjectionSetOut)measurement;
            // The surface comes from the set-out's alignment, which also supplies the grid for the
            // grid definition block.
            CProjectionSurface projectionSurface = projectionSetOut.Alignment.ProjectionSurface;
            CAlignment alignment = projectionSetOut.Alignment;
            // A set-out with no targeted points writes nothing at all and leaves the flag as it
            // was.
            if (projectionSetOut.TargetedPoints.Count > 0)
            {
              WriteProjectionSurfaceBlock(p_Writer, projectionSurface, measurements, p_SnapshotIdsAndPoints);
              WriteGridDefinitionBlock(p_Writer, alignment);
              WriteSurfaceScanBlock(p_Writer, projectionSetOut, measurements, p_SnapshotIdsAndPoints);
              newHeader = true;
            }
          }
        }

        // Updated even for items that were not exported, which is what the secure-point check
        // relies on.
        lastMeasurementType = currentMeasurementType;
        // Pre-increment counts the current item. With start 10 and 5 percent per item, the third
        // item reports 10 + 15 = 25; the int cast truncates any fraction.
        p_Progress.PercentCompleted = startProgress + (int)(++currentCount * partPerMeasurement);
      }

      // Sets the exact end of the portion, making up for truncation and for an early cancel.
      p_Progress.PercentCompleted = startProgress + (int)p_TransformerPortion;
    }

    /// <summary>
    /// Writes the set-out's surface outline: each border line as a row, then a totals row.
    /// </summary>
    private void WriteProjectionSurfaceBlock(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface,
      CMeasurementCollection p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      WriteScanAreaTitle(p_Writer);
      WriteScanAreaHeader(p_Writer);
      WriteScanAreaValues(p_Writer, p_ProjectionSurface, p_Measurements);
    }

    /// <summary>
    /// A blank line separates this block from the previous one, and the title goes into the second
    /// cell to match the leading empty cell of every row.
    /// </summary>
    private void WriteScanAreaTitle(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.area"));
    }//  WriteScanAreaTitle(..)

    private void WriteScanAreaHeader(CCsvWriter p_Writer)
    {
      // Twenty-one cells: the room-measurement columns up to the id, then area size and surface
      // slope, then targeting, photo and tilt sensor; WriteScanAreaMeasurementLine and
      // WriteScanAreaSummary must pad to this order.
      p_Writer.WriteLine(String.Empty,
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_start_pt"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_end_pt"),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_east", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_north", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_height", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_left", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_right", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.d_hor", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.d_slope", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.h_diff", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.PERCENT),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.ONE_TO_N),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.INCH_FEET),
        GetLocalizedHeaderItem("export.text.room_measurement.diameter", EResultValueType.eDistance),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.id"),
        GetLocalizedHeaderItem("export.text.room_scan.surface.area_size", EResultValueType.eArea), GetLocalizedHeaderItem("export.text.room_scan.surface.slope", EResultValueType.eSlope),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.photo"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.tilt_sensor")
        );
    }

    private void WriteScanAreaValues(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface, CMeasurementCollection p_Measurements)
    {
      // Running totals over the border lines, written later in the d_hor and d_slope columns of
      // the totals row.
      double distHor = 0;
      double distSlop = 0;

      foreach (CLine line in p_ProjectionSurface.BorderLines)
      {
        // Deleted border lines are left out of both the rows and the totals.
        if (!line.Deleted)
        {
          distHor += line.GetHorDist();
          distSlop += line.GetSlopeDist();
          WriteScanAreaMeasurementLine(p_Writer, line, p_Measurements);
        }
      }

      // Written after the loop even when every border line is deleted, in which case both totals
      // are 0.
      WriteScanAreaSummary(p_Writer, p_ProjectionSurface, distHor, distSlop);
    }

    private void WriteScanAreaSummary(CCsvWriter p_Writer, CProjectionSurface p_ProjectionSurface, double p_DistHor, double p_DistSlop)
    {
      // The eight empty cells cover the leading cell, both point ids, the three coordinate columns
      // and both angles, so the totals land under d_hor and d_slope.
      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty); /* offset for the line values */

      WriteSingleResult(p_Writer, p_DistHor, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_DistSlop, EResultValueType.eDistance);

      // Five empty cells skip h_diff, the three slope columns and the diameter, putting the
      // surface index under the id heading.
      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, p_ProjectionSurface.GetTypeSpecificIndex());

      WriteSingleResult(p_Writer, p_ProjectionSurface.GetScanArea(), EResultValueType.eArea);

      WriteSingleResult(p_Writer, p_ProjectionSurface.GetScanSlope(), EResultValueType.eSlope);

      // The two empty cells fill targeting and photo before the row ends.
      p_Writer.WriteLine(String.Empty, String.Empty);
    }

    private void WriteScanAreaMeasurementLine(CCsvWriter p_Writer, CLine p_Line, CMeasurementCollection p_Context)
    {
      // Results are looked up by key, such as DISTHOR, from this list for each column below.
      List<CResult> results = p_Line.GetResults(p_Context, CTransformationToGroundView.Default);
      CPoint endPoint = p_Line.EndPoint;

      // The leading empty cell keeps the row aligned with the header, whose first cell is also
      // empty.
      p_Writer.Write(String.Empty, p_Line.StartPoint.GetShortId(), endPoint.GetShortId()); /* offset and shortid for start and end point */

      // The end point's model coordinates go where the header places the east, north and height
      // columns.
      WriteSingleResult(p_Writer, p_Line.EndPoint.ModelPoint);
      WriteSingleResult(p_Writer, results, "ANGLELEFT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "ANGLERIGHT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.ONE_TO_N);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.INCH_FEET);

      // After the diameter, three empty cells fill the id, area size and surface slope columns,
      // which only the totals row uses.
      WriteCircleDiameter(p_Writer, endPoint, p_Context);
      p_Writer.Write(String.Empty);
      p_Writer.Write(String.Empty);
      p_Writer.Write(String.Empty);
      // Fills the targeting column from the end point's kind and offset.
      WriteMeasurementKind(p_Writer, endPoint.MeasurementKind, endPoint.Offset);
      p_Writer.Write(String.Empty); /* photo */
      // The tilt-sensor column is taken from the line, not from its end point.
      WriteCompensator(p_Writer, p_Line);
    }

    /// <summary>
    /// Writes nothing unless the alignment's point cloud is a CGrid.
    /// </summary>
    private void WriteGridDefinitionBlock(CCsvWriter p_Writer, CAlignment p_Alignment)
    {
      // nur wenn point cloud in 3d raum (mit raster) exisitert

      if (p_Alignment.PointCloud is CGrid)
      {
        WriteGridDefinitionHeader(p_Writer);
        WriteGridDefinitionValues(p_Writer, (CGrid)p_Alignment.PointCloud);
      }
    }

    /// <summary>
    /// Header of five cells: the leading empty cell, then dx, dy, shift x and shift y.
    /// </summary>
    private void WriteGridDefinitionHeader(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.pattern"));
      p_Writer.WriteLine(
                 String.Empty,
                  CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.dx"),
                  CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.dy"),
                  CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.shift_x"),
                  CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.shift_y")
       );

    }

    private void WriteGridDefinitionValues(CCsvWriter p_Writer, CGrid p_Grid)
    {
      // Leading empty cell, then the four grid values under their headings in header order.
      p_Writer.Write(String.Empty);

      WriteSingleResult(p_Writer, p_Grid.Dx, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Dy, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Shiftx, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_Grid.Shifty, EResultValueType.eDistance);

      p_Writer.WriteLine(String.Empty);
    }

    /// <summary>
    /// Writes one row per measured target point of the set-out, then a single volume row.
    /// </summary>
    private void WriteSurfaceScanBlock(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut,
      CMeasurementCollection p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      WriteSurfaceScanTitle(p_Writer);
      WriteSurfaceScanHeader(p_Writer);
      WriteSurfaceScanValues(p_Writer, p_ProjectionSetOut, p_Measurements, p_SnapshotIdsAndPoints);
    }

    private void WriteSurfaceScanTitle(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.room_scan.surface.scan"));
    }//  WriteSurfaceScanTitle(..)

    private void WriteSurfaceScanHeader(CCsvWriter p_Writer)
    {
      // Same columns as the scan-area header up to the id, then deviation from plane and volume in
      // place of area size and slope.
      p_Writer.WriteLine(String.Empty,
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_start_pt"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_end_pt"),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_east", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_north", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_height", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_left", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_right", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.d_hor", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.d_slope", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.h_diff", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.PERCENT),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.ONE_TO_N),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.INCH_FEET),
        GetLocalizedHeaderItem("export.text.room_measurement.diameter", EResultValueType.eDistance),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.id"),
        GetLocalizedHeaderItem("export.text.room_scan.surface.deviation_from_plane", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_scan.surface.volume", EResultValueType.eVolume),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.photo"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.tilt_sensor")
        );
    }

    private void WriteSurfaceScanValues(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut, CMeasurementCollection p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      /* Be aware that all points are written to one CSV block */
      foreach (CProjectionSetOutItem projectionSetOutItem in p_ProjectionSetOut.TargetedPoints)
      {
        // Targets with no measured point id have not been measured yet and get no row.
        if (!String.IsNullOrEmpty(projectionSetOutItem.MeasuredPointId))
        {
          // The id found here is cast straight to CPoint, so the collection must return a point
          // for every measured point id.
          CPoint measuredPoint = (CPoint)p_Measurements.Find(projectionSetOutItem.MeasuredPointId);
          if (!measuredPoint.Deleted)
          {
            WriteRoomMeasurementSurfaceScanPoint(p_Writer, p_ProjectionSetOut, projectionSetOutItem, measuredPoint, p_Measurements, p_SnapshotIdsAndPoints);
          }
        }
      }
      // Written once after all points, even when no target qualified.
      WriteSurfaceScanSummary(p_Writer, p_ProjectionSetOut, p_Measurements);
    }

    private void WriteSurfaceScanSummary(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut, CMeasurementCollection p_Measurements)
    {
     // The seventeen empty cells span every column up to and including the deviation, so the
     // volume lands under its heading.
     p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, 
       String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty); /* offset for the line values */

      // The volume is computed by the set-out against the whole collection.
      WriteSingleResult(p_Writer, p_ProjectionSetOut.GetScanVolume(p_Measurements), EResultValueType.eVolume);

      // Three empty cells for targeting, photo and tilt sensor close the row.
      p_Writer.WriteLine(String.Empty, String.Empty, String.Empty);
    }

    /// <summary>
    /// Reuses the room-measurement header, whose area column holds the scan area in the summary
    /// row.
    /// </summary>
    private void WriteScanBlock(CCsvWriter p_Writer, CScan p_Scan, CMeasurementCollection p_Context)
    {
      WriteScanTitle(p_Writer);
      WriteRoomMeasurementHeader(p_Writer);
      WriteScanValues(p_Writer, p_Scan, p_Context);
    }

    private static void WriteScanTitle(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.room_scan"));
    }//  WriteScanTitle(..)

    private void WriteScanValues(CCsvWriter p_Writer, CScan p_Scan, CMeasurementCollection p_Context)
    {
      // Totals over the scan's own non-deleted lines, written in the summary row.
      double distHor = 0;
      double distVert = 0;

      foreach (CMeasurement measurement in p_Scan.Items)
      {
        // Only lines inside the scan give rows; other item types and deleted lines are skipped and
        // are not counted in the totals.
        if (measurement is CLine && !measurement.Deleted)
        {
          CLine line = (CLine)measurement;
          WriteScanMeasurementLine(p_Writer, line, p_Context);
          distHor += line.GetHorDist();
          distVert += line.GetVertDist();
        }
      }

      // Called even when the scan holds no lines, with both totals 0.
      WriteScanSummary(p_Writer, p_Scan, distHor, distVert);
    }

    private void WriteScanMeasurementLine(CCsvWriter p_Writer, CLine p_Line, CMeasurementCollection p_Context)
    {
      List<CResult> results = p_Line.GetResults(p_Context, CTransformationToGroundView.Default);

      CPoint endPoint = p_Line.EndPoint;

      // Leading empty cell, then the start and end point short ids.
      p_Writer.Write(String.Empty, p_Line.StartPoint.GetShortId(), endPoint.GetShortId());

      WriteSingleResult(p_Writer, endPoint.ModelPoint);
      WriteSingleResult(p_Writer, results, "ANGLELEFT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "ANGLERIGHT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.ONE_TO_N);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.INCH_FEET);

      // After the diameter, two empty cells fill the id and area columns, which only the summary
      // row uses.
      WriteCircleDiameter(p_Writer, p_Line.EndPoint, p_Context);
      p_Writer.Write(String.Empty);
      p_Writer.Write(String.Empty);

      // Fills the targeting column from the end point's kind and offset.
      WriteMeasurementKind(p_Writer, endPoint.MeasurementKind, endPoint.Offset);
      p_Writer.Write(String.Empty); /* photo */
      WriteCompensator(p_Writer, p_Line);
    }

    private void WriteScanSummary(CCsvWriter p_Writer, CScan p_Scan, double p_DistHor, double p_DistVert)
    {
      // The scan computes its outline and area results from its own items, not from the whole
      // collection.
      List<CResult> results = p_Scan.GetResults(p_Scan.Items, CTransformationToGroundView.Default);

      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty); /* offset for the line values */

      // Under d_hor goes the sum of horizontal distances, under d_slope the SCANOUTLINE result
      // rather than a sum of slope distances, and under h_diff the sum of vertical distances.
      WriteSingleResult(p_Writer, p_DistHor, EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "SCANOUTLINE", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, p_DistVert, EResultValueType.eDistance);
      // Four empty cells skip the three slope columns and the diameter, so the scan's measurement
      // number sits under the id heading.
      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, p_Scan.GetMeasurementNumber());

      // The scan area fills the area column of the room-measurement header.
      WriteSingleResult(p_Writer, results, "SCANAREA", EResultValueType.eArea);

      // Empty cells for targeting, photo and tilt sensor end the row.
      p_Writer.Write(String.Empty);
      p_Writer.WriteLine(String.Empty, String.Empty);
    }

    /// <summary>
    /// Writes a height reference as a one-row block with its own title and header.
    /// </summary>
    private void WriteHeightReferenceBlock(CCsvWriter p_Writer, CReferenceHeight p_ReferenceHeight, IList<CMeasurement> p_Measurements)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.height_reference"));
      WriteHeightReferenceHeader(p_Writer);

      /* Fill with measurement values */
      String formatString = GetDoubleFormatter(EResultValueType.eDistance);
      IFormatProvider provider = GetFormatProvider();

      // The dash stays in the east and north cells when the reference has no model point.
      String localizedEast = "-";
      String localizedNorth = "-";
      // The height comes from the reference value itself, so it is always filled, converted to the
      // display unit and formatted like other distances.
      String localizedHeight = CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ReferenceHeight, EResultValueType.eDistance).ToString(formatString, provider);
      if (p_ReferenceHeight.ModelPoint != null)
      {
        localizedEast = CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ModelPoint.East, EResultValueType.eDistance).ToString(formatString, provider);
        localizedNorth = CLocalization.Instance.Units.GetLocalizedValue(p_ReferenceHeight.ModelPoint.North, EResultValueType.eDistance).ToString(formatString, provider);
      }
      // An empty array of measurement kinds is passed as the last argument.
      String measurementKind = GetMeasurementKindField(p_ReferenceHeight.MeasurementKind, p_ReferenceHeight.Offset, new EMeasurementKind[0]);
      // Six cells matching WriteHeightReferenceHeader: leading empty cell, id, east, north, height
      // and the kind/offset field.
      p_Writer.WriteLine(String.Empty, p_ReferenceHeight.GetShortId(), localizedEast, localizedNorth, localizedHeight, measurementKind);
    }

    private void WriteHeightReferenceHeader(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty,
                 CLocalization.Instance.GetLocalizedText("export.text.height_reference.point_id"),
                 GetLocalizedHeaderItem("export.text.height_reference.east", EResultValueType.eDistance),
                 GetLocalizedHeaderItem("export.text.height_reference.north", EResultValueType.eDistance),
                 GetLocalizedHeaderItem("export.text.height_reference.height", EResultValueType.eDistance),
                 CLocalization.Instance.GetLocalizedText("export.text.height_reference.offset")
       );
    }

    #region Room Measurement

    /// <summary>
    /// Writes a free point's row, first opening a room-measurement section when WriteMeasurements
    /// asks for one.
    /// </summary>
    private void WriteRoomMeasurementItem(CCsvWriter p_Writer, CPoint p_Point, IEnumerable<CMeasurement> p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints, bool p_NewHeader)
    {
      if (p_NewHeader)
      {
        WriteRoomMeasurementTitle(p_Writer);
        WriteRoomMeasurementHeader(p_Writer);
      }

      WriteRoomMeasurementPoint(p_Writer, p_Point, p_Measurements, p_SnapshotIdsAndPoints);
    }

    /// <summary>
    /// Nineteen cells; room-measurement, scan and secure-point rows written here must pad to this
    /// order, with the area column used only by scan summaries.
    /// </summary>
    private void WriteRoomMeasurementHeader(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty,
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_start_pt"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.line_end_pt"),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_east", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_north", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.end_pt_height", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_left", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.angle_right", EResultValueType.eAngle),
        GetLocalizedHeaderItem("export.text.room_measurement.d_hor", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.d_slope", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.h_diff", EResultValueType.eDistance),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.PERCENT),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.ONE_TO_N),
        GetLocalizedHeaderItem("export.text.room_measurement.slope", EUnitSlope.INCH_FEET),
        GetLocalizedHeaderItem("export.text.room_measurement.diameter", EResultValueType.eDistance),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.id"),
        GetLocalizedHeaderItem("export.text.room_scan.area", EResultValueType.eArea),
        CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.photo"),
        CLocalization.Instance.GetLocalizedText("export.text.room_measurement.tilt_sensor")
        );
    }

    /// <summary>
    /// Blank separator line, then the title in the second cell.
    /// </summary>
    private static void WriteRoomMeasurementTitle(CCsvWriter p_Writer)
    {
      p_Writer.WriteLine(String.Empty);
      p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.room_measurement"));      
    }//  WriteRoomMeasurementTitle(..)

    /// <summary>
    /// A point has no start point, so the start-point cell is left empty and the short id goes
    /// under the end-point heading.
    /// </summary>
    private void WriteRoomMeasurementPoint(CCsvWriter p_Writer, CPoint p_Point, IEnumerable<CMeasurement> p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      p_Writer.Write(String.Empty, String.Empty, p_Point.GetShortId()); /* offset and shortid for end point */

      WriteSingleResult(p_Writer, p_Point.ModelPoint);
      // Eight empty cells stand for the two angles, three distances and three slopes, which only a
      // line has.
      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty);

      WriteCircleDiameter(p_Writer, p_Point, p_Measurements);
      // Empty id and area cells precede the targeting column.
      p_Writer.Write(String.Empty, String.Empty);

      WriteMeasurementKind(p_Writer, p_Point.MeasurementKind, p_Point.Offset);
      // The photo cell is looked up for this point in the snapshot map.
      WritePhoto(p_Writer, p_Point, p_SnapshotIdsAndPoints);
      WriteCompensator(p_Writer, p_Point);      
    }

    /// <summary>
    /// Builds a surface-scan row for a measured target: point data as in a room measurement, plus
    /// its deviation in the deviation-from-plane column.
    /// </summary>
    private void WriteRoomMeasurementSurfaceScanPoint(CCsvWriter p_Writer, CProjectionSetOut p_ProjectionSetOut, CProjectionSetOutItem p_Item, CPoint p_Point, CMeasurementCollection p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      p_Writer.Write(String.Empty, String.Empty, p_Point.GetShortId()); /* offset and shortid for end point */

      WriteSingleResult(p_Writer, p_Point.ModelPoint);
      p_Writer.Write(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty); /* offset for the line values */

      WriteCircleDiameter(p_Writer, p_Point, p_Measurements);

      // Empty cell under the id heading.
      p_Writer.Write(String.Empty);


      double hDeviation, vDeviation;
      // Both deviations are computed, but only the vertical one is written, under the
      // deviation-from-plane heading.
      p_Item.GetDeviation(p_ProjectionSetOut.Alignment, p_Measurements, out hDeviation, out vDeviation);
      WriteSingleResult(p_Writer, vDeviation, EResultValueType.eDistance);
      
      // The volume column stays empty on point rows; only the summary row fills it.
      p_Writer.Write(String.Empty);
      WriteMeasurementKind(p_Writer, p_Point.MeasurementKind, p_Point.Offset);
      WritePhoto(p_Writer, p_Point, p_SnapshotIdsAndPoints);
      WriteCompensator(p_Writer, p_Point); 
    }

    /// <summary>
    /// Writes a free line's row; the point columns describe the end point, and the angles,
    /// distances and slopes come from the line's results.
    /// </summary>
    private void WriteRoomMeasurementLine(CCsvWriter p_Writer, CLine p_Line, CMeasurementCollection p_Context, Dictionary<String, String> p_SnapshotIdsAndPoints)
    {
      List<CResult> results = p_Line.GetResults(p_Context, CTransformationToGroundView.Default);

      p_Writer.Write(String.Empty, p_Line.StartPoint.GetShortId(), p_Line.EndPoint.GetShortId()); /* offset and shortid for start and end point */

      WriteSingleResult(p_Writer, p_Line.EndPoint.ModelPoint);
      WriteSingleResult(p_Writer, results, "ANGLELEFT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "ANGLERIGHT", EResultValueType.eAngle);
      WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.ONE_TO_N);
      WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.INCH_FEET);

      WriteCircleDiameter(p_Writer, p_Line.EndPoint, p_Context);
      // Empty id and area cells before targeting.
      p_Writer.Write(String.Empty, String.Empty);
      WriteMeasurementKind(p_Writer, p_Line.EndPoint.MeasurementKind, p_Line.EndPoint.Offset);
      // The photo is looked up for the end point, not for the line.
      WritePhoto(p_Writer, p_Line.EndPoint, p_SnapshotIdsAndPoints);
      WriteCompensator(p_Writer, p_Line);
    }

    /// <summary>
    /// Fills one cell with the diameter of a circle centred on the given point, or leaves it empty.
    /// Every call scans the whole collection, so the cost grows with the collection size for each
    /// row written.
    /// </summary>
    private void WriteCircleDiameter(CCsvWriter p_Writer, CPoint p_Point, IEnumerable<CMeasurement> p_Measurements)
    {
      // NaN marks that no matching circle was found.
      double diameter = Double.NaN;
      foreach (CMeasurement m in p_Measurements)
      {
        if (m is CCircle && !m.Deleted)
        {
          CCircle circle = (CCircle)m;
          // The first non-deleted circle whose centre equals the point wins; later circles with
          // the same centre are ignored.
          if (circle.Center.Equals(p_Point))
          {
            diameter = circle.Diameter;
            break;
          }
        }
      }
      // Exactly one cell is written either way, so the columns that follow keep their place.
      if (!double.IsNaN(diameter))
      {
        WriteSingleResult(p_Writer, diameter, EResultValueType.eDistance);
      } else
      {
        p_Writer.Write(String.Empty);
      }
    }

    /// <summary>
    /// Line overload of WriteRoomMeasurementItem; the title and header rule is the same as for
    /// points.
    /// </summary>
    private void WriteRoomMeasurementItem(CCsvWriter p_Writer, CLine p_Line, CMeasurementCollection p_Measurements, Dictionary<String, String> p_SnapshotIdsAndPoints, bool p_NewHeader)
    {
      if (p_NewHeader)
      {
        WriteRoomMeasurementTitle(p_Writer);
        WriteRoomMeasurementHeader(p_Writer);
      }

      WriteRoomMeasurementLine(p_Writer, p_Line, p_Measurements, p_SnapshotIdsAndPoints);
    }
    #endregion

    #endregion

    #endregion

  }
}
