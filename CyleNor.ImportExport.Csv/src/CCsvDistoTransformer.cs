/*
 * Writes a measurement file as Disto-style CSV rows. WriteMeasurements walks the measurements in
 * order, keeps those IsExportMeasurement accepts, and hands each to a block writer chosen by its
 * runtime type. Lines, line calculations and area/volume blocks look up their lines by id in the
 * same collection. Each line is rendered through WriteStandardMeasurement, which writes a fixed
 * column layout followed by kind, photo and compensator fields. A header is written again only
 * when the exported type changes, and progress is advanced per measurement.
 */
using System.Collections.Generic;
using System;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.ImportExport.Common;
using System.Text;

namespace CyleNor.ImportExport.Csv
{
	/// <summary>
	/// Overrides only which measurements are exported and how they are laid out; the delimiter,
	/// file ending and encoding are passed unchanged to the base.
	/// </summary>
	public class CCsvDistoTransformer : CCsvApplicationTransformer
	{
		public CCsvDistoTransformer( char p_Delimiter, string p_FileEnding, Encoding p_Encoding )
			: base( p_Delimiter, p_FileEnding, p_Encoding )
		{
		}

		/// <summary>
		/// Accepts only the six types WriteMeasurements dispatches on, and only if not marked
		/// deleted. A rejected measurement writes nothing but still counts toward progress.
		/// </summary>
		protected override bool IsExportMeasurement(CMeasurement p_Measurement)
		{
			return  ((p_Measurement is CLine) || (p_Measurement is CSequence) || (p_Measurement is CMeasurementError)
			      || (p_Measurement is CStationing) || (p_Measurement is CSecurePoint) || (p_Measurement is CAreaVol))
			       &&
			       !p_Measurement.Deleted;
		}

		protected override void WriteMeasurements( CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile,
		                                           Dictionary<string, string> p_SnapshotIdsAndPoints,
		                                           CObservedProgress p_Progress, float p_TransformerPortion,
		                                           CDataTransformer.IsCancelledDelegate p_IsCancelled )
		{
		    // Type of the last exported measurement of any kind; secure points compare against it.
		    Type oldObjectType = null;
		    // Same as above but never set by error items, so an error written between two lines
		    // does not force a second line header.
		    Type oldNonErrorType = null;
		    var measurements = p_MeasurementFile.Measurements;
		    float oneMeasurementPortion = p_TransformerPortion;

		    if ( measurements.Count != 0 )
		    {
		        // Per-measurement share, e.g. a portion of 40 over 8 measurements gives 5 each.
		        // With zero measurements the division is skipped and the loop never runs.
		        oneMeasurementPortion = p_TransformerPortion / measurements.Count;
		    }
		    // Captured once so each update below is start plus a share, not an accumulation.
		    int currentProgress  = p_Progress.PercentCompleted;
		    int i = 0;

		    foreach ( var measurement in measurements )
		    {
		        // Cancellation is polled before each measurement; after a break the assignment
		        // following the loop still reports the full portion.
		        if ( p_IsCancelled() )
		        {
		            break;
		        }

		        if ( IsExportMeasurement( measurement ) )
		        {
		            var currentObjectType = measurement.GetType();
		            if ( measurement is CLine )
		            {
		                // oldNonErrorType starts null, so the first line always gets a header. A
		                // sequence or area block in between also changes it, so a line that
		                // follows one opens a fresh header.
		                var newHeader = ( currentObjectType != oldNonErrorType );
		                WriteStandardMeasurementItem( p_Writer, measurement as CLine, measurements, p_SnapshotIdsAndPoints, newHeader );
		            }
		            else if ( measurement is CSequence )
		            {
		                WriteLineCalculationBlock( p_Writer, measurement as CSequence, measurements, p_SnapshotIdsAndPoints );
		            }
                    else if (measurement is CMeasurementError)
                    {
                        WriteErrorItem(p_Writer, measurement as CMeasurementError);
                    }
                    else if (measurement is CStationing)
                    {
                        var stationing = (CStationing)measurement;
                        WriteStationingBlock(p_Writer, stationing);
                        // The stationing block is followed by the sensor's move from its old to
                        // its new location.
                        WriteSensorPositionBlock(p_Writer, stationing.OldSensorLocation, stationing.NewSensorLocation);
                    }
                    else if (measurement is CSecurePoint)
                    {
                        // Unlike lines, this compares against oldObjectType, which includes
                        // errors. An error item between two secure points therefore triggers a new
                        // header.
                        var newHeader = ((currentObjectType != oldObjectType) && (oldObjectType != typeof(CSecurePoint)));
                        var securePoint = (CSecurePoint)measurement;
                        WriteSecurePointItem(p_Writer, securePoint, newHeader);
                    }
                    else if (measurement is CAreaVol)
                    {
                        WriteAreaVolBlock( p_Writer, measurement as CAreaVol, measurements, p_SnapshotIdsAndPoints);
                    }
                    
		            oldObjectType = currentObjectType;
		            // Both trackers are updated only for exported measurements, so skipped or
		            // deleted ones do not break a header run.
		            if ( currentObjectType != typeof( CMeasurementError ) ) { oldNonErrorType = currentObjectType; }
		        }
				// Pre-increment makes the first measurement already report one share; the int cast
				// truncates, which is corrected by the final assignment below.
				p_Progress.PercentCompleted = currentProgress + ( int )( ( ++i ) * oneMeasurementPortion );
		    }
		    // Sets the exact end value regardless of truncation or cancellation.
		    p_Progress.PercentCompleted = currentProgress + ( int )( p_TransformerPortion );
		}

	    private void WriteAreaVolBlock( CCsvWriter p_Writer, CAreaVol p_AreaVol, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints )
	    {
	        // Counts as a plain area only when both heights are within 1e-5 of zero, otherwise as
	        // a volume. The flag selects the title and whether volume columns are filled.
	        bool isArea = Math.Abs( p_AreaVol.Height ) < 0.00001 && Math.Abs( p_AreaVol.SlopeHeight ) < 0.00001;
	        p_Writer.WriteLine( string.Empty );
	        WriteAreaVolHeader( p_Writer, isArea );
            double heightDifference = 0;
            foreach( var line in p_AreaVol.BorderLines )
            {
                // A pad of 7 matches the seven area/volume result columns of this block's header,
                // so each border line's kind, photo and compensator fields fall under the same
                // headers as in the summary row.
                WriteStandardMeasurement(p_Writer, line.Id, p_Measurements, p_SnapshotIdsAndPoints, 7);
                // The block's height difference is the sum of the border lines' vertical
                // distances, not a value from the area results.
                heightDifference += line.GetVertDist();
            }

            WriteAreaVolMeasurement( p_Writer, p_AreaVol, p_Measurements, isArea, heightDifference );
	    }

	    private void WriteAreaVolMeasurement( CCsvWriter p_Writer, CAreaVol p_AreaVol, CMeasurementCollection p_Measurements, bool p_IsArea, double p_HeighDifference )
	    {
            var results = p_AreaVol.GetResults(p_Measurements, CTransformationToGroundView.Default);
            // Five empty fields stand in for the lead, start, end and two angle columns, so the
            // outline lengths land under the horizontal and slope distance headers and the summed
            // height under the height difference.
            p_Writer.Write( string.Empty, string.Empty, string.Empty, string.Empty, string.Empty );

            WriteSingleResult(p_Writer, results, "OUTLINEHOR", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "OUTLINESLOPE", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, p_HeighDifference, EResultValueType.eDistance);

            // Three empty fields skip the three slope-of-line columns so the area slope lines up
            // with its header.
            p_Writer.Write( string.Empty, string.Empty, string.Empty );
            WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
            WriteSingleResult(p_Writer, results, "HORAREA", EResultValueType.eArea);
            WriteSingleResult(p_Writer, results, "SLOPEAREA", EResultValueType.eArea);
            if ( !p_IsArea )
            {
                WriteSingleResult(p_Writer, results, "VOLHEIGHT", EResultValueType.eDistance);
                WriteSingleResult(p_Writer, results, "VOLUME", EResultValueType.eVolume);
                WriteSingleResult(p_Writer, results, "SLOPEHEIGHT", EResultValueType.eDistance);
                WriteSingleResult(p_Writer, results, "SLOPEVOL", EResultValueType.eVolume);
            }
            else
            {
                // Area blocks leave the four height/volume columns empty so the index still lands
                // in the id column.
                p_Writer.Write( string.Empty, string.Empty, string.Empty, string.Empty );
            }

            // Ends the summary row with the area/volume index and two empty trailing fields.
            p_Writer.WriteLine( p_AreaVol.GetTypeSpecificIndex(), string.Empty, string.Empty );
	    }

	    private void WriteAreaVolHeader( CCsvWriter p_Writer, bool p_IsArea )
	    {
	        p_Writer.WriteLine( string.Empty, p_IsArea ? CLocalization.Instance.GetLocalizedText( "export.text.area" ) : CLocalization.Instance.GetLocalizedText( "export.text.volume" ) );
	        // Passing true leaves the row open so the area/volume column headers continue on the
	        // same CSV line.
	        WriteStandardMeasurementHeaderLine( p_Writer, true );
            p_Writer.WriteLine(GetLocalizedHeaderItem("export.text.areavol_measurement.area_slope", EUnitSlope.PERCENT),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.area", EResultValueType.eArea),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.slope_area", EResultValueType.eArea),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.height", EResultValueType.eDistance),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.volume", EResultValueType.eVolume),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.slope_height", EResultValueType.eDistance),
                               GetLocalizedHeaderItem("export.text.areavol_measurement.slope_volume", EResultValueType.eVolume),
                               p_IsArea ? CLocalization.Instance.GetLocalizedText("export.text.areavol_measurement.area_id")
                                        : CLocalization.Instance.GetLocalizedText("export.text.areavol_measurement.volume_id"),
                               CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting"),
                               CLocalization.Instance.GetLocalizedText("export.text.areavol_measurement.photo"),
                               CLocalization.Instance.GetLocalizedText("export.text.areavol_measurement.tilt_sensor")
                               );
	    }

	    /// <summary>
	    /// Writes a title, the standard header, one row per sequence item and a result row led by
	    /// "=".
	    /// </summary>
	    private void WriteLineCalculationBlock( CCsvWriter p_Writer, CSequence p_Sequence, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints )
	    {
	        p_Writer.WriteLine( string.Empty );
	        p_Writer.WriteLine( string.Empty, CLocalization.Instance.GetLocalizedText( "export.text.line_calculation" ) );

	        WriteStandardMeasurementHeaderLine( p_Writer, false );

	        foreach ( var sequenceItem in p_Sequence.Items )
	        {
	            // Any operation other than subtract is shown as "+".
	            var lead = ( sequenceItem.SequenceOperation == ESequenceOperation.eSubtract ) ? "-" : "+";
	            WriteStandardMeasurement(p_Writer, sequenceItem.LineId, p_Measurements, p_SnapshotIdsAndPoints, 0, lead);
	        }
	        p_Writer.Write( "=" );

	        // After the "=" lead, four empty fields skip start, end and both angle columns so the
	        // three distance results fall under their headers.
	        p_Writer.Write( string.Empty, string.Empty, string.Empty, string.Empty );
            var results = p_Sequence.GetResults(p_Measurements, CTransformationToGroundView.Default);
            WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
	        // Three empty fields skip the three slope columns, putting the sequence index under
	        // the poly id header.
	        p_Writer.WriteLine(string.Empty, string.Empty, string.Empty, p_Sequence.GetTypeSpecificIndex());

	    }

	    private void WriteStandardMeasurementHeaderLine( CCsvWriter p_Writer, bool p_AppendMore )
	    {
	        // The leading empty field heads the lead column used for "+", "-" or "="; the slope
	        // header appears three times, once per unit, to match the three slope values in each
	        // row.
	        p_Writer.Write( string.Empty,
	                        CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement.line_start" ),
	                        CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement.line_end" ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.angle_left", EResultValueType.eAngle ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.angle_right", EResultValueType.eAngle ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.d_hor", EResultValueType.eDistance ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.d_slope", EResultValueType.eDistance ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.h_diff", EResultValueType.eDistance ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.slope", EUnitSlope.PERCENT ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.slope", EUnitSlope.DEG_MIN_SEC ),
	                        GetLocalizedHeaderItem( "export.text.standard_measurement.slope", EUnitSlope.INCH_FEET )
	            );
	        // With p_AppendMore true the row stays open for the caller; otherwise the poly id,
	        // targeting, photo and tilt headers finish it.
	        if ( !p_AppendMore )
	        {
	            p_Writer.WriteLine(
	                CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement.poly_id" ),
	                CLocalization.Instance.GetLocalizedText( "export.text.room_scan.targeting" ),
	                CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement.photo" ),
	                CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement.tilt_sensor" )
	                );
	        }
	    }

	    private void WriteStandardMeasurementItem( CCsvWriter p_Writer, CLine p_Line, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, bool p_NewHeader)
	    {
	        // Consecutive lines pass false and share the header written for the first.
	        if ( p_NewHeader )
	        {
	            WriteStandardMeasurementHeader( p_Writer );
	        }
	        WriteStandardMeasurement(p_Writer, p_Line.Id, p_Measurements, p_SnapshotIdsAndPoints, 0);
	    }

	    private void WriteStandardMeasurementHeader( CCsvWriter p_Writer )
	    {
	        p_Writer.WriteLine( string.Empty );
	        p_Writer.WriteLine( string.Empty, CLocalization.Instance.GetLocalizedText( "export.text.standard_measurement" ) );

	        WriteStandardMeasurementHeaderLine( p_Writer, false );
	    }


	    private void WriteStandardMeasurement( CCsvWriter p_Writer, string p_LineId, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, int p_FieldsToPad, string p_LeadItem)
	    {
            // The id must resolve to a CLine in the collection; any other measurement type makes
            // this cast throw.
            CLine line = (CLine)p_Measurements.Find(p_LineId);
	        var results = line.GetResults(p_Measurements, CTransformationToGroundView.Default);
            p_Writer.Write(p_LeadItem);
            p_Writer.Write(line.StartPoint.GetShortId());
            p_Writer.Write(line.EndPoint.GetShortId());
            WriteSingleResult(p_Writer, results, "ANGLELEFT", EResultValueType.eAngle);
            WriteSingleResult(p_Writer, results, "ANGLERIGHT", EResultValueType.eAngle);
            WriteSingleResult(p_Writer, results, "DISTHOR", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "DISTSLOPE", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "DISTVERT", EResultValueType.eDistance);
            WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.PERCENT);
            WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.DEG_MIN_SEC);
            WriteSingleResult(p_Writer, results, "SLOPE", EUnitSlope.INCH_FEET);

	        // This single empty field fills the poly id column; p_FieldsToPad adds further empty
	        // fields for callers whose header has extra columns.
	        p_Writer.Write( string.Empty );
	        for ( int i = 0; i < p_FieldsToPad; ++i )
	        {
	            p_Writer.Write( string.Empty );
	        }

            // Kind, offset and photo are taken from the line's end point, not its start point.
            WriteMeasurementKind(p_Writer, line.EndPoint.MeasurementKind, line.EndPoint.Offset);
	        WritePhoto( p_Writer, line.EndPoint, p_SnapshotIdsAndPoints );
	        WriteCompensator( p_Writer, line );
	    }

        /// <summary>
        /// Convenience overload with an empty lead field, used for plain lines and area border
        /// lines.
        /// </summary>
        private void WriteStandardMeasurement(CCsvWriter p_Writer, string p_LineId, CMeasurementCollection p_Measurements, Dictionary<string, string> p_SnapshotIdsAndPoints, int p_FieldsToPad)
        {
            WriteStandardMeasurement(p_Writer, p_LineId, p_Measurements, p_SnapshotIdsAndPoints, p_FieldsToPad, string.Empty);
        }
   }

}
