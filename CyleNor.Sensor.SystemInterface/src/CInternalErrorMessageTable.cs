/*
 * Provides the error message table for this package as a lazily created static singleton. Each
 * call of GetErrorMessages builds a new array that pairs every internal error ID with a short text
 * and, for most entries, the popup to show. GetPackageId and GetUnitId name the owner of these
 * IDs. The unit string is the same literal the state classes pass when they throw exceptions
 * carrying these IDs.
 */
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Sensor.SystemInterface
{
	public class CInternalErrorMessageTable : CErrorMessageTable
	{
		/// <summary>
		/// Created on the first access of Instance and never replaced afterwards.
		/// </summary>
		private static CInternalErrorMessageTable _Instance;

		public static CInternalErrorMessageTable Instance
		{
			get
			{
				// Locking on the type object makes the null check and the creation atomic, so
				// concurrent first callers all receive the same instance. Every access takes the
				// lock, not only the first one.
				lock (typeof(CInternalErrorMessageTable))
				{
					if (_Instance == null)
					{
						_Instance = new CInternalErrorMessageTable();
					}
				}
				return _Instance;
			}
		}

		/// <summary>
		/// Each call creates fresh CErrorMessage objects, so a caller may keep or change the
		/// returned array without affecting later calls.
		/// </summary>
		public override CErrorMessage[] GetErrorMessages()
		{
			// The size must match the entries filled below, at indexes 0 to 46. When an ID is
			// added, this count must grow: a slot left unfilled stays null, and an index past 46
			// throws IndexOutOfRangeException.
			CErrorMessage[] array = new CErrorMessage[47];
			// Most failures share the generic command-failed popup and differ only in their ID and
			// text.
			array[0] = new CErrorMessage(ID.IdeUnknownError, "unknown error", CPopupId.Error_SensorCommandFailed);
			array[1] = new CErrorMessage(ID.IdeTimeout, "timeout occured", CPopupId.Error_SensorCommandFailed);
			array[2] = new CErrorMessage(ID.IdeConnect, "connect failed", CPopupId.Error_SensorCommandFailed);
			// This is the only entry that uses the connection-lost popup instead of the
			// command-failed one.
			array[3] = new CErrorMessage(ID.IdeTcpConnectionLost, "TCP connection lost", CPopupId.Error_SensorConnectionLost);
			array[4] = new CErrorMessage(ID.IdeUdpPacketsLost, "one or more UDP packets have been lost", CPopupId.Error_SensorCommandFailed);
			array[5] = new CErrorMessage(ID.IdeMeasureAngle, "measure angle failed", CPopupId.Error_SensorCommandFailed);
			array[6] = new CErrorMessage(ID.IdeMeasureIncline, "measure incline failed", CPopupId.Error_SensorCommandFailed);
			array[7] = new CErrorMessage(ID.IdeMeasurePolar, "measure polar failed", CPopupId.Error_SensorCommandFailed);
			array[8] = new CErrorMessage(ID.IdeMeasureRawAngle, "measure raw angle failed", CPopupId.Error_SensorCommandFailed);
			array[9] = new CErrorMessage(ID.IdeMeasureRawDistance, "measure raw distance failed", CPopupId.Error_SensorCommandFailed);
			array[10] = new CErrorMessage(ID.IdePositionRelative, "position relative failed", CPopupId.Error_SensorCommandFailed);
			array[11] = new CErrorMessage(ID.IdePositionAbsolute, "position absolute failed", CPopupId.Error_SensorCommandFailed);
			array[12] = new CErrorMessage(ID.IdeSetValue, "set value failed", CPopupId.Error_SensorCommandFailed);
			array[13] = new CErrorMessage(ID.IdeCalcCollimation, "calculate collimation failed", CPopupId.Error_SensorCommandFailed);
			array[14] = new CErrorMessage(ID.IdeCalcHeightIndex, "calculate height index failed", CPopupId.Error_SensorCommandFailed);
			array[15] = new CErrorMessage(ID.IdeCalcTiltAxis, "calculate tilt axis failed", CPopupId.Error_SensorCommandFailed);
			array[16] = new CErrorMessage(ID.IdePositionGo, "position go failed", CPopupId.Error_SensorCommandFailed);
			array[17] = new CErrorMessage(ID.IdePositionStop, "position stop failed", CPopupId.Error_SensorCommandFailed);
			array[18] = new CErrorMessage(ID.IdePositionVelocity, "position velocity failed", CPopupId.Error_SensorCommandFailed);
			array[19] = new CErrorMessage(ID.IdePositionDirection, "position direction failed", CPopupId.Error_SensorCommandFailed);
			array[20] = new CErrorMessage(ID.IdePositionAccelerate, "position accelerate failed", CPopupId.Error_SensorCommandFailed);
			array[21] = new CErrorMessage(ID.IdeImageSnap, "image snap failed", CPopupId.Error_SensorCommandFailed);
			array[22] = new CErrorMessage(ID.IdeMeasureRawIncline, "measure raw incline failed", CPopupId.Error_SensorCommandFailed);
			array[23] = new CErrorMessage(ID.IdeUdpDatagram, "bad Udp datagram received", CPopupId.Error_SensorCommandFailed);
			array[24] = new CErrorMessage(ID.IdeGetValue, "get value failed", CPopupId.Error_SensorCommandFailed);
			array[25] = new CErrorMessage(ID.IdeGetBattery, "get battery failed", CPopupId.Error_SensorCommandFailed);
			array[26] = new CErrorMessage(ID.IdeLaserMode, "laser mode failed", CPopupId.Error_SensorCommandFailed);
			array[27] = new CErrorMessage(ID.IdeImageMode, "image mode failed", CPopupId.Error_SensorCommandFailed);
			array[28] = new CErrorMessage(ID.IdeImageBrightness, "image brightness failed", CPopupId.Error_SensorCommandFailed);
			array[29] = new CErrorMessage(ID.IdeImageZoom, "image zoom failed", CPopupId.Error_SensorCommandFailed);
			array[30] = new CErrorMessage(ID.IdeImageCenter, "image center failed", CPopupId.Error_SensorCommandFailed);
			array[31] = new CErrorMessage(ID.IdeLevelMode, "level mode failed", CPopupId.Error_SensorCommandFailed);
			array[32] = new CErrorMessage(ID.IdeImageLevel, "image level failed", CPopupId.Error_SensorCommandFailed);
			array[33] = new CErrorMessage(ID.IdeGetMotorStatus, "get motor status failed", CPopupId.Error_SensorCommandFailed);
			array[34] = new CErrorMessage(ID.IdeSrvExec, "service command failed", CPopupId.Error_SensorCommandFailed);
			array[35] = new CErrorMessage(ID.IdeUnsupportedEvent, "unsupported event", CPopupId.Error_SensorCommandFailed);
			array[36] = new CErrorMessage(ID.IdeInitialisePlatform, "initialise platform failed", CPopupId.Error_SensorCommandFailed);
			array[37] = new CErrorMessage(ID.IdeUninitialisePlatform, "uninitialise platform failed", CPopupId.Error_SensorCommandFailed);
			array[38] = new CErrorMessage(ID.IdeEventLevel, "unexpected level event", CPopupId.Error_SensorCommandFailed);
			array[39] = new CErrorMessage(ID.IdeGetTemperature, "get temperature failed", CPopupId.Error_SensorCommandFailed);
			array[40] = new CErrorMessage(ID.IdePin, "pin failed", CPopupId.Error_SensorCommandFailed);
			array[41] = new CErrorMessage(ID.IdePuk, "puk failed", CPopupId.Error_SensorCommandFailed);
			array[42] = new CErrorMessage(ID.IdeChangeFace, "change face failed", CPopupId.Error_SensorCommandFailed);
			array[43] = new CErrorMessage(ID.IdePing, "ping failed", CPopupId.Error_SensorCommandFailed);
			array[44] = new CErrorMessage(ID.IdeDisconnect, "disconnect failed", CPopupId.Error_SensorCommandFailed);
			// The last two entries are built without a popup ID, unlike every entry above them.
			array[45] = new CErrorMessage(ID.IdeEventMissing, "event missing");
			array[46] = new CErrorMessage(ID.IdeCommandCancelled, "command cancelled");
			return array;
		}

		/// <summary>
		/// Identifies the package that owns the IDs in this table.
		/// </summary>
		public override EPackages GetPackageId()
		{
			return EPackages.SystemInterface;
		}

		/// <summary>
		/// The same literal the state classes pass as the source when they throw ExceptionTimeout
		/// and the cleanup exceptions with these IDs.
		/// </summary>
		public override string GetUnitId()
		{
			return "CyleNor.Sensor.SystemInterface";
		}

		/// <summary>
		/// Private, so Instance is the only way to obtain the table.
		/// </summary>
		private CInternalErrorMessageTable()
		{
		}
	}
}
