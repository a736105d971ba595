/*
 * Exports one measurement file to a delimited text file. Transform creates the file in the output
 * folder and writes a shared header (title, sensor serial number, free-text lines, setup date and
 * time, folder and file names). It then passes the same writer to the subclass's WriteMeasurements
 * for the body. The protected helpers give subclasses uniform cell formatting: values go through
 * the localization unit conversion and are printed with the user's decimal separator, and missing
 * values become empty cells. Sensor position, secure point and stationing blocks write a header
 * row followed by value rows, and the compensator helpers close each row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;

namespace CyleNor.ImportExport.Csv
{
	/// <summary>
	/// Subclasses choose the delimiter, file ending and encoding through the constructor, and they
	/// implement WriteMeasurements and IsExportMeasurement; everything else here is shared row and
	/// cell formatting.
	/// </summary>
	public abstract class CCsvApplicationTransformer : CApplicationTransformer
	{		
		#region Construction

		/// <summary>
		/// The three values are stored unchanged. The ending is appended to the item's display
		/// name, the delimiter goes to CCsvWriter, and the ending and delimiter together pick the
		/// number precision in GetDoubleFormatter.
		/// </summary>
		protected CCsvApplicationTransformer(char p_Delimiter, string p_FileEnding, Encoding p_Encoding)
		{
			_Delimiter = p_Delimiter;
			_FileEnding = p_FileEnding;
			_Encoding = p_Encoding;
		}

		#endregion

		#region Methods

		protected bool IsTxtFormat()		
		{
			// Both conditions must hold: a ".txt" ending with ';' as the delimiter returns false
			// and so gets twelve decimals.
			return _FileEnding.EndsWith(".txt") && _Delimiter == '\t';
		}

		protected CultureInfo GetFormatProvider()
		{
			// Any setting other than Point yields a comma.
			String decimalSeparator = CConfiguration.Instance.UserSettings.DecimalSeparator == EDecimalSeparator.Point ? "." : ",";

			// InvariantCulture is read-only, so it is cloned before its separator is changed.
			// Everything except the decimal separator stays invariant; for example 1234.5 with
			// "F3" and a comma separator prints "1234,500".
			CultureInfo formatProvider = (CultureInfo) CultureInfo.InvariantCulture.Clone();
			formatProvider.NumberFormat.NumberDecimalSeparator = decimalSeparator;
			return formatProvider;
		}

		/// <summary>
		/// Slopes get four decimals and all other types three, but only in tab-separated .txt
		/// output. Any other output gets twelve for every type; for example a slope of 0.1234567
		/// becomes "0.1235" in .txt and "0.123456700000" otherwise.
		/// </summary>
		protected String GetDoubleFormatter(EResultValueType p_ValueType)
		{
			Boolean txtFormat = IsTxtFormat();

			switch (p_ValueType)
			{
				case EResultValueType.eSlope:
					return txtFormat ? "F4" : "F12";

				default:
					return txtFormat ? "F3" : "F12";
			}
		}

		protected override void Transform(CItemMeasurementFile p_Item, CMeasurementFile p_MeasurementFile, Dictionary<String, String> p_SnapshotIdsAndPoints, String p_OutputPath,
		                                  CObservedProgress p_Progress, Single p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled)
		{
			// Without a dimension the method returns before the file is created, so no output file
			// exists for this item.
			if (p_MeasurementFile.Measurements.GetDimension() == null)
				return;

			// The append flag is false, so an existing file with the same name is overwritten.
			String fileName = Path.Combine(p_OutputPath, p_Item.DisplayName + _FileEnding);
			TextWriter writer = new StreamWriter(fileName, false, _Encoding);			
			// Rows always end in CRLF, whatever the platform default is.
			writer.NewLine = "\r\n";

			using (CCsvWriter csvWriter = new CCsvWriter(writer, _Delimiter))
			{				
				// The header must come first, because both calls write in order to the same
				// writer.
				WriteMainHeader(csvWriter, p_MeasurementFile, p_Item);

				WriteMeasurements(csvWriter, p_MeasurementFile, p_SnapshotIdsAndPoints, p_Progress, p_TransformerPortion, p_IsCancelled);
			}
		}

		protected abstract void WriteMeasurements(CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile, Dictionary<String, String> p_SnapshotIdsAndPoints, CObservedProgress p_Progress,
		                                          Single p_TransformerPortion, CDataTransformer.IsCancelledDelegate p_IsCancelled);

		protected abstract bool IsExportMeasurement(CMeasurement p_Measurement);

		protected virtual void WriteErrorItem(CCsvWriter p_Writer, CMeasurementError p_MeasurementError)
		{
			// The default row is an empty first field followed by "Error " and the error id;
			// subclasses may override it to add more cells.
			p_Writer.WriteLine(String.Empty, "Error " + Convert.ToString(p_MeasurementError.ErrorId));
		}

		protected void WriteMainHeader(CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile, CItemMeasurementFile p_Item)
		{
			// This order fixes the file layout: title and free text, then setup date and time,
			// then the file information block.
			WriteHeaderBlock(p_Writer, p_MeasurementFile);
			WriteSetupBlock(p_Writer, p_Item);
			WriteOpenFileBlock(p_Writer, p_Item);
		}

		private void WriteHeaderBlock(CCsvWriter p_Writer, CMeasurementFile p_MeasurementFile)
		{
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.title"));

			// "-" stands in when there is no current sensor location; otherwise the serial number
			// is formatted invariantly, so it does not depend on the user's culture.
			String serialNumber = p_MeasurementFile.CurrentSensorLocation == null ? "-" : p_MeasurementFile.CurrentSensorLocation.SensorSerialNumber.ToString(CultureInfo.InvariantCulture);
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.serial_number"), serialNumber);
			p_Writer.WriteLine(String.Empty);

			String[] freeText = CConfiguration.Instance.UserSettings.FreeText;
			// Each configured free-text line becomes its own row, in its configured order.
			foreach (String line in freeText)
			{
				p_Writer.WriteLine(String.Empty, line);
			}
		}

		private void WriteOpenFileBlock(CCsvWriter p_Writer, CItemMeasurementFile p_Item)
		{
			p_Writer.WriteLine(String.Empty);
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.file"));
			p_Writer.WriteLine(String.Empty,
			                   CLocalization.Instance.GetLocalizedText("export.text.folder_name"),
			                   CLocalization.Instance.GetLocalizedText("export.text.file_name"),
			                   CLocalization.Instance.GetLocalizedText("export.text.file_info"));

			String folderName = "-";
			// Items whose parent is a temporary project get "-" as the folder name instead of the
			// parent's name.
			if (!(p_Item.Parent is CItemTemporaryProject))
				folderName = p_Item.Parent.Name;
			
			// The values line up under the three headings above: the parent folder, the display
			// name, and Name under the file info heading.
			p_Writer.WriteLine(String.Empty, folderName, p_Item.DisplayName, p_Item.Name);
		}

		private void WriteSetupBlock(CCsvWriter p_Writer, CItemMeasurementFile p_Item)
		{
			p_Writer.WriteLine(String.Empty);
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.setup"));
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.setup.date"), CLocalization.Instance.GetLocalizedText("export.text.setup.time"));

		    // The setup date and time both come from the item's earliest timestamp, and the
		    // localized time is requested with false as its second argument.
		    DateTime timeStampMin = p_Item.TimeStampMin;
            p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedDate(timeStampMin), CLocalization.Instance.GetLocalizedTime(timeStampMin, false));
		}

		protected String GetLocalizedHeaderItem(String p_Id, EResultValueType p_ValueType)
		{
			// The localized unit is passed as an argument to the text for p_Id, so each column
			// heading carries the unit its values are converted to.
			return CLocalization.Instance.GetLocalizedText(p_Id, CLocalization.Instance.Units.GetLocalizedUnit(p_ValueType, true));
		}

		protected String GetLocalizedHeaderItem(String p_Id, EUnitSlope p_SlopeUnit)
		{
			return CLocalization.Instance.GetLocalizedText(p_Id, CLocalization.Instance.Units.GetLocalizedUnit(p_SlopeUnit, true));
		}
		
		protected void WriteSingleResult(CCsvWriter p_Writer, List<CResult> p_Results, String p_ResultId, EResultValueType p_ValueType)
		{
			// Uses the first result with a matching id. A missing result or a NaN value still
			// writes an empty cell, so the following cells stay in their columns.
			CResult result = p_Results.Find(p_Result => p_Result.ResultID == p_ResultId);
			if (result != null && !Double.IsNaN(result.Value))
			{
				WriteSingleResult(p_Writer, result.Value, p_ValueType);
			}
			else
			{
				p_Writer.Write(String.Empty);
			}
		}

		protected void WriteSingleResult(CCsvWriter p_Writer, Double p_Value, EResultValueType p_ValueType)
		{
			String formatString = GetDoubleFormatter(p_ValueType);
			CultureInfo formatProvider = GetFormatProvider();

			// The value is converted to the display unit before formatting, and a conversion that
			// yields NaN also becomes an empty cell.
			Double localizedValue = CLocalization.Instance.Units.GetLocalizedValue(p_Value, p_ValueType);
			p_Writer.Write(!Double.IsNaN(localizedValue) ? localizedValue.ToString(formatString, formatProvider) : String.Empty);
		}

        protected void WriteSingleResult(CCsvWriter p_Writer, CModelPoint p_ModelPoint)
        {
            // Coordinates use the distance precision (three or twelve decimals).
            String formatString = GetDoubleFormatter(EResultValueType.eDistance);
            CultureInfo formatProvider = GetFormatProvider();

            // A null point still writes three empty cells, one for each coordinate, so the row
            // keeps its column layout.
            if (p_ModelPoint == null)
            {
                p_Writer.Write(String.Empty);
                p_Writer.Write(String.Empty);
                p_Writer.Write(String.Empty);
                return;
            }

            // The East, North, H order matches the coordinate headings used by the sensor position
            // and secure point headers.
            p_Writer.Write(CLocalization.Instance.Units.GetLocalizedValue(p_ModelPoint.East, EResultValueType.eDistance).ToString(formatString, formatProvider));
            p_Writer.Write(CLocalization.Instance.Units.GetLocalizedValue(p_ModelPoint.North, EResultValueType.eDistance).ToString(formatString, formatProvider));
            p_Writer.Write(CLocalization.Instance.Units.GetLocalizedValue(p_ModelPoint.H, EResultValueType.eDistance).ToString(formatString, formatProvider));
        }

		protected void WritePhoto(CCsvWriter p_Writer, CPoint p_Point, Dictionary<String, String> p_SnapshotIdsAndPoints)
		{
			// The point counts as photographed when its id appears among the dictionary's values,
			// not its keys; otherwise the cell is empty.
			p_Writer.Write(p_SnapshotIdsAndPoints.ContainsValue(p_Point.Id) ? CLocalization.Instance.GetLocalizedText("export.text.photo.yes") : String.Empty);
		}

		/// <summary>
		/// The compensator overloads each end the current row with WriteLine. A null at any level
		/// writes "-" in place of the on/off text.
		/// </summary>
		protected void WriteCompensator(CCsvWriter p_Writer, CPoint p_Point)
		{
			if (p_Point != null)
			{
				WriteCompensator(p_Writer, p_Point.SensorPoint);
			}
			else
			{
				p_Writer.WriteLine("-");
			}
		}

		private void WriteCompensator(CCsvWriter p_Writer, CSecurePoint p_SecurePoint)
		{
			if (p_SecurePoint != null)
			{
				WriteCompensator(p_Writer, p_SecurePoint.SensorPoint);
			}
			else
			{
				p_Writer.WriteLine("-");
			}
		}

		protected void WriteCompensator(CCsvWriter p_Writer, CLine p_Line)
		{
			if(p_Line != null)
			{
				// A line's compensator state is taken from its end point.
				WriteCompensator(p_Writer, p_Line.EndPoint);				
			}
			else
			{
				p_Writer.WriteLine("-");
			}
		}

		private void WriteCompensator(CCsvWriter p_Writer, CSensorPoint p_SensorPoint)
		{
			if (p_SensorPoint != null)
			{
			    // The raw state is cast to the enum, and every state other than Disabled counts as
			    // on.
			    EInclinationPlaneState state = (EInclinationPlaneState) p_SensorPoint.CompensatorState;
                Boolean isOn = state != EInclinationPlaneState.Disabled;
				WriteCompensatorState(p_Writer, isOn);
			}
			else
			{
				p_Writer.WriteLine("-");
			}
		}

		private void WriteCompensatorState(CCsvWriter p_Writer, Boolean p_Enabled)
		{
			p_Writer.WriteLine(CLocalization.Instance.GetLocalizedText(p_Enabled ? "export.text.tilt_sensor.on" : "export.text.tilt_sensor.off"));
		}

		/// <summary>
		/// Unlike the EResultValueType overload, this one converts with the slope unit. It checks
		/// for NaN both before and after conversion, and it always uses slope precision (four or
		/// twelve decimals).
		/// </summary>
		protected void WriteSingleResult(CCsvWriter p_Writer, List<CResult> p_Results, String p_ResultId, EUnitSlope p_UnitSlope)
		{
			CResult result = p_Results.Find(p_Result => p_Result.ResultID == p_ResultId);

			if (result != null && !Double.IsNaN(result.Value))
			{
				Double localizedValue = CLocalization.Instance.Units.GetLocalizedValue(result.Value, p_UnitSlope);
                if (!Double.IsNaN(localizedValue))
                {
                    String formatString = GetDoubleFormatter(EResultValueType.eSlope);
                    CultureInfo formatProvider = GetFormatProvider();
                    p_Writer.Write(localizedValue.ToString(formatString, formatProvider));
                }
                else
                {
                    p_Writer.Write(String.Empty);
                }
			}
			else
			{
				p_Writer.Write(String.Empty);
			}
		}

		/// <summary>
		/// Only the last location is written, with no shift row; p_LastSensorLocation must not be
		/// null, because WriteSensorPositionValues reads its Location.
		/// </summary>
		protected void WriteSensorPositionBlock(CCsvWriter p_Writer, CSensorLocation p_LastSensorLocation)
		{
			WriteSensorPositionHeader(p_Writer);
			WriteSensorPositionValues(p_Writer, p_LastSensorLocation, CLocalization.Instance.GetLocalizedText("export.text.sensor_position.last"));
		}

		protected void WriteSensorPositionBlock(CCsvWriter p_Writer, CSensorLocation p_OldSensorLocation, CSensorLocation p_NewSensorLocation)
		{
			WriteSensorPositionHeader(p_Writer);
			// The old row is optional, but p_NewSensorLocation must not be null because its row is
			// always written; the shift row appears only when both locations exist.
			if (p_OldSensorLocation != null)
			{
				WriteSensorPositionValues(p_Writer, p_OldSensorLocation, CLocalization.Instance.GetLocalizedText("export.text.sensor_position.old"));
			}
			WriteSensorPositionValues(p_Writer, p_NewSensorLocation, CLocalization.Instance.GetLocalizedText("export.text.sensor_position.new"));
			WriteSensorPositionShift(p_Writer, p_OldSensorLocation, p_NewSensorLocation);
		}

		private void WriteSensorPositionHeader(CCsvWriter p_Writer)
		{
			p_Writer.WriteLine(String.Empty);
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.sensor_position"));
			// Two empty fields come before the headings so that East, North and Height sit above
			// the coordinate cells, which follow the empty field and the label in each value row.
			p_Writer.WriteLine(String.Empty,
				String.Empty,
				GetLocalizedHeaderItem("export.text.sensor_position.east", EResultValueType.eDistance),
				GetLocalizedHeaderItem("export.text.sensor_position.north", EResultValueType.eDistance),
				GetLocalizedHeaderItem("export.text.sensor_position.height", EResultValueType.eDistance));
		}

		private void WriteSensorPositionValues(CCsvWriter p_Writer, CSensorLocation p_SensorLocation, String p_TimeId)
		{
			// Writes an empty field and the label, then the three coordinate cells, and ends the
			// row.
			p_Writer.Write(String.Empty, p_TimeId);

			WriteSingleResult(p_Writer, p_SensorLocation.Location);

            p_Writer.WriteLine(String.Empty);
		}

		private void WriteSensorPositionShift(CCsvWriter p_Writer, CSensorLocation p_OldSensorLocation, CSensorLocation p_NewSensorLocation)
		{
			if (p_OldSensorLocation != null && p_NewSensorLocation != null)
			{
				p_Writer.Write(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.sensor_position.shift"));

				// Each shift is the new value minus the old one, computed before unit conversion;
				// for example East 100.000 to 100.012 gives 0.012, which is converted and then
				// formatted.
				Double shiftEast = p_NewSensorLocation.Location.East - p_OldSensorLocation.Location.East;
				Double shiftNorth = p_NewSensorLocation.Location.North - p_OldSensorLocation.Location.North;
				Double shiftHeight = p_NewSensorLocation.Location.H - p_OldSensorLocation.Location.H;

				WriteSingleResult(p_Writer, shiftEast, EResultValueType.eDistance);
				WriteSingleResult(p_Writer, shiftNorth, EResultValueType.eDistance);
				WriteSingleResult(p_Writer, shiftHeight, EResultValueType.eDistance);

				p_Writer.WriteLine(String.Empty);
			}
		}

		/// <summary>
		/// No tolerance check is done here, so the tolerance cell stays empty. The title and header
		/// are written only when p_NewHeader is set, so a caller can put one header over a run of
		/// points.
		/// </summary>
		protected void WriteSecurePointItem(CCsvWriter p_Writer, CSecurePoint p_SecurePoint, Boolean p_NewHeader)
		{
			if (p_NewHeader)
			{
				WriteSecureLocationTitle(p_Writer);
				WriteSecurePointHeader(p_Writer);
			}

			WriteSecurePointValues(p_Writer, p_SecurePoint, false, false);
		}

		private void WriteSecureLocationTitle(CCsvWriter p_Writer)
		{
			p_Writer.WriteLine(String.Empty);
			p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.stationing.secure_location"));
		}

		private void WriteSecurePointValues(CCsvWriter p_Writer, CSecurePoint p_SecurePoint, Boolean p_ToleranceDesired, Boolean p_ToleranceExceeded)
		{		
			// The cells follow WriteSecurePointHeader: empty field, short id and point type, then
			// tolerance, the three coordinates, measurement kind or offset, photo and tilt sensor.
			p_Writer.Write(String.Empty, p_SecurePoint.GetShortId(), CLocalization.Instance.GetLocalizedText("export.text.stationing.secure_point"));

			if (p_ToleranceDesired)
			{
                // An exceeded tolerance gives the failed text and a kept tolerance gives the
                // passed text.
                String localizedTolerance = p_ToleranceExceeded ? CLocalization.Instance.GetLocalizedText("export.text.stationing.point_failed") : CLocalization.Instance.GetLocalizedText("export.text.stationing.point_passed");
				p_Writer.Write(localizedTolerance);
			}
			else
			{
				p_Writer.Write(String.Empty);
			}

            WriteSingleResult(p_Writer, p_SecurePoint.ModelPoint); 
			// Manual is excluded, so manually targeted secure points leave the offset cell empty.
			WriteMeasurementKind(p_Writer, p_SecurePoint.MeasurementKind, p_SecurePoint.Offset, new List<EMeasurementKind> { EMeasurementKind.Manual });
			// The photo cell depends only on whether PersistentImageRaw is present.
			p_Writer.Write(p_SecurePoint.PersistentImageRaw != null ? CLocalization.Instance.GetLocalizedText("export.text.photo.yes") : CLocalization.Instance.GetLocalizedText("export.text.photo.no"));
			// The compensator cell also ends the row.
			WriteCompensator(p_Writer, p_SecurePoint);
		}

		protected void WriteStationingBlock(CCsvWriter p_Writer, CStationing p_StationCheck)
		{
			// The title row carries text only for relocation. The header is followed by the
			// settings row, one row per secure point and the pass or fail summary.
			WriteStationingTitle(p_Writer, p_StationCheck);
			WriteSecurePointHeader(p_Writer);
			WriteStationingValues(p_Writer, p_StationCheck);
		}

		private static void WriteStationingTitle(CCsvWriter p_Writer, CStationing p_StationCheck)
		{
			p_Writer.WriteLine(String.Empty);
			if (p_StationCheck.StationingType == EStationingType.RelocateStation)
			{
				p_Writer.WriteLine(String.Empty, CLocalization.Instance.GetLocalizedText("export.text.stationing.relocate"));
			}
		}

		private void WriteStationingValues(CCsvWriter p_Writer, CStationing p_StationCheck)
		{
			WriteStationingSetting(p_Writer, p_StationCheck);

			// Outliers are read by the same index as SecurePoints, so the list needs at least as
			// many entries as there are secure points. A true entry marks that point's tolerance
			// as failed.
			IList<Boolean> outliers = p_StationCheck.GetOutliers();

			IList<CSecurePoint> securePoints = p_StationCheck.SecurePoints;
			for (Int32 c = 0; c < securePoints.Count; c++)
			{
				WriteSecurePointValues(p_Writer, securePoints[c], true, outliers[c]);
			}

			WriteStationCheckSummary(p_Writer, p_StationCheck);
		}

		private void WriteStationingSetting(CCsvWriter p_Writer, CStationing p_StationCheck)
		{
			// The two empty fields put the label under the point type heading and the tolerance
			// value under the tolerance heading.
			p_Writer.Write(String.Empty, String.Empty, CLocalization.Instance.GetLocalizedText("export.text.stationing.setting"));
		    
            WriteSingleResult(p_Writer, p_StationCheck.Tolerance, EResultValueType.eDistance);
			
            p_Writer.WriteLine(String.Empty);
		}

        private static void WriteStationCheckSummary(CCsvWriter p_Writer, CStationing p_StationCheck)
        {            
			// The overall Passed flag alone decides the summary; the per-point outlier results
			// above do not affect it.
			String localizedSummary = p_StationCheck.Passed ?
				                      CLocalization.Instance.GetLocalizedText("export.text.stationing.successful") : CLocalization.Instance.GetLocalizedText("export.text.stationing.failed");
			p_Writer.WriteLine(String.Empty, localizedSummary);
        }

		private void WriteSecurePointHeader(CCsvWriter p_Writer)
		{
			p_Writer.WriteLine(String.Empty, 
                               CLocalization.Instance.GetLocalizedText("export.text.stationing.point_id"),
                               CLocalization.Instance.GetLocalizedText("export.text.stationing.point_type"),
							   GetLocalizedHeaderItem("export.text.stationing.tolerance", EResultValueType.eDistance),
							   GetLocalizedHeaderItem("export.text.stationing.sp_east", EResultValueType.eDistance),
							   GetLocalizedHeaderItem("export.text.stationing.sp_north", EResultValueType.eDistance),
							   GetLocalizedHeaderItem("export.text.stationing.sp_height", EResultValueType.eDistance),
                               CLocalization.Instance.GetLocalizedText("export.text.stationing.offset"),
							   CLocalization.Instance.GetLocalizedText("export.text.stationing.photo"),							   
							   CLocalization.Instance.GetLocalizedText("export.text.stationing.tilt_sensor"));
		}

		protected void WriteMeasurementKind(CCsvWriter p_Writer, EMeasurementKind p_MeasurementKind, Double p_Offset)
		{
			// With an empty exclusion list, every supported kind produces text.
			WriteMeasurementKind(p_Writer, p_MeasurementKind, p_Offset, new List<EMeasurementKind>());
		}

		protected void WriteMeasurementKind(CCsvWriter p_Writer, EMeasurementKind p_MeasurementKind, Double p_Offset, IList<EMeasurementKind> p_ExcludeKinds)
		{
			p_Writer.Write(GetMeasurementKindField(p_MeasurementKind, p_Offset, p_ExcludeKinds));
		}

		protected String GetMeasurementKindField(EMeasurementKind p_MeasurementKind, Double p_Offset, IList<EMeasurementKind> p_ExcludeKinds)
		{
			// An excluded kind yields an empty cell before any formatting or kind check, so
			// excluded kinds never reach the exception below.
			if(p_ExcludeKinds.Contains(p_MeasurementKind)) return String.Empty;

			// The offset text is built for every kind but used only by the two offset kinds. It
			// always has three decimals, even outside .txt output; for example 0.25 with a comma
			// separator gives "0,250" followed by the unit.
			CultureInfo formatProvider = GetFormatProvider();
			Double localizedValue = CLocalization.Instance.Units.GetLocalizedValue(p_Offset, EResultValueType.eDistance);
			String localizedString = localizedValue.ToString("F3", formatProvider);
            String localizedUnit = CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true);
		    // The number and the unit are joined with no space between them.
		    String offset = String.Format("{0}{1}", localizedString, localizedUnit );

			switch (p_MeasurementKind)
			{
				case EMeasurementKind.Manual:
					return CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting.manual");

				case EMeasurementKind.Automatic:
					return CLocalization.Instance.GetLocalizedText("export.text.room_scan.targeting.auto");

				case EMeasurementKind.Cad:
					return CLocalization.Instance.GetLocalizedText("export.text.room_measurement.targeting.cad");

				case EMeasurementKind.OffsetRuler:
					return CLocalization.Instance.GetLocalizedText("export.text.room_measurement.targeting.ruler");

				case EMeasurementKind.OffsetCustomRuler:
					return CLocalization.Instance.GetLocalizedText("export.text.room_measurement.targeting.offset", offset);

				case EMeasurementKind.OffsetVerticalRuler:
					return CLocalization.Instance.GetLocalizedText("export.text.room_measurement.targeting.offset", offset);						

				default:
					// Any kind not listed throws, and the exception leaves the file only partly
					// written.
					throw new ArgumentOutOfRangeException("p_MeasurementKind");
			}
		}

		#endregion

		#region Attributes

		/// <summary>
		/// These are set once in the constructor and shared by Transform, IsTxtFormat and the
		/// formatting helpers.
		/// </summary>
		private readonly Char _Delimiter;
		private readonly String _FileEnding;
		private readonly Encoding _Encoding;

		#endregion
	}
}
