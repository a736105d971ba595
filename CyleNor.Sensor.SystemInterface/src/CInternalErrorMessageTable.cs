using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Sensor.SystemInterface
{
	public class CInternalErrorMessageTable : CErrorMessageTable
	{
		private static CInternalErrorMessageTable _Instance;

		public static CInternalErrorMessageTable Instance
		{
			get
			{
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

		public override CErrorMessage[] GetErrorMessages()
		{
			CErrorMessage[] array = new CErrorMessage[47];
			array[0] = new CErrorMessage(10400u, "unknown error", CPopupId.Error_SensorCommandFailed);
			array[1] = new CErrorMessage(10401u, "timeout occured", CPopupId.Error_SensorCommandFailed);
			array[2] = new CErrorMessage(10402u, "connect failed", CPopupId.Error_SensorCommandFailed);
			array[3] = new CErrorMessage(10403u, "TCP connection lost", CPopupId.Error_SensorConnectionLost);
			array[4] = new CErrorMessage(10404u, "one or more UDP packets have been lost", CPopupId.Error_SensorCommandFailed);
			array[5] = new CErrorMessage(10405u, "measure angle failed", CPopupId.Error_SensorCommandFailed);
			array[6] = new CErrorMessage(10406u, "measure incline failed", CPopupId.Error_SensorCommandFailed);
			array[7] = new CErrorMessage(10407u, "measure polar failed", CPopupId.Error_SensorCommandFailed);
			array[8] = new CErrorMessage(10408u, "measure raw angle failed", CPopupId.Error_SensorCommandFailed);
			array[9] = new CErrorMessage(10409u, "measure raw distance failed", CPopupId.Error_SensorCommandFailed);
			array[10] = new CErrorMessage(10410u, "position relative failed", CPopupId.Error_SensorCommandFailed);
			array[11] = new CErrorMessage(10411u, "position absolute failed", CPopupId.Error_SensorCommandFailed);
			array[12] = new CErrorMessage(10412u, "set value failed", CPopupId.Error_SensorCommandFailed);
			array[13] = new CErrorMessage(10413u, "calculate collimation failed", CPopupId.Error_SensorCommandFailed);
			array[14] = new CErrorMessage(10414u, "calculate height index failed", CPopupId.Error_SensorCommandFailed);
			array[15] = new CErrorMessage(10415u, "calculate tilt axis failed", CPopupId.Error_SensorCommandFailed);
			array[16] = new CErrorMessage(10416u, "position go failed", CPopupId.Error_SensorCommandFailed);
			array[17] = new CErrorMessage(10417u, "position stop failed", CPopupId.Error_SensorCommandFailed);
			array[18] = new CErrorMessage(10418u, "position velocity failed", CPopupId.Error_SensorCommandFailed);
			array[19] = new CErrorMessage(10419u, "position direction failed", CPopupId.Error_SensorCommandFailed);
			array[20] = new CErrorMessage(10420u, "position accelerate failed", CPopupId.Error_SensorCommandFailed);
			array[21] = new CErrorMessage(10421u, "image snap failed", CPopupId.Error_SensorCommandFailed);
			array[22] = new CErrorMessage(10422u, "measure raw incline failed", CPopupId.Error_SensorCommandFailed);
			array[23] = new CErrorMessage(10423u, "bad Udp datagram received", CPopupId.Error_SensorCommandFailed);
			array[24] = new CErrorMessage(10424u, "get value failed", CPopupId.Error_SensorCommandFailed);
			array[25] = new CErrorMessage(10426u, "get battery failed", CPopupId.Error_SensorCommandFailed);
			array[26] = new CErrorMessage(10427u, "laser mode failed", CPopupId.Error_SensorCommandFailed);
			array[27] = new CErrorMessage(10428u, "image mode failed", CPopupId.Error_SensorCommandFailed);
			array[28] = new CErrorMessage(10429u, "image brightness failed", CPopupId.Error_SensorCommandFailed);
			array[29] = new CErrorMessage(10430u, "image zoom failed", CPopupId.Error_SensorCommandFailed);
			array[30] = new CErrorMessage(10431u, "image center failed", CPopupId.Error_SensorCommandFailed);
			array[31] = new CErrorMessage(10432u, "level mode failed", CPopupId.Error_SensorCommandFailed);
			array[32] = new CErrorMessage(10433u, "image level failed", CPopupId.Error_SensorCommandFailed);
			array[33] = new CErrorMessage(10434u, "get motor status failed", CPopupId.Error_SensorCommandFailed);
			array[34] = new CErrorMessage(10435u, "service command failed", CPopupId.Error_SensorCommandFailed);
			array[35] = new CErrorMessage(10440u, "unsupported event", CPopupId.Error_SensorCommandFailed);
			array[36] = new CErrorMessage(10441u, "initialise platform failed", CPopupId.Error_SensorCommandFailed);
			array[37] = new CErrorMessage(10442u, "uninitialise platform failed", CPopupId.Error_SensorCommandFailed);
			array[38] = new CErrorMessage(10443u, "unexpected level event", CPopupId.Error_SensorCommandFailed);
			array[39] = new CErrorMessage(10444u, "get temperature failed", CPopupId.Error_SensorCommandFailed);
			array[40] = new CErrorMessage(10445u, "pin failed", CPopupId.Error_SensorCommandFailed);
			array[41] = new CErrorMessage(10446u, "puk failed", CPopupId.Error_SensorCommandFailed);
			array[42] = new CErrorMessage(10447u, "change face failed", CPopupId.Error_SensorCommandFailed);
			array[43] = new CErrorMessage(10448u, "ping failed", CPopupId.Error_SensorCommandFailed);
			array[44] = new CErrorMessage(10450u, "disconnect failed", CPopupId.Error_SensorCommandFailed);
			array[45] = new CErrorMessage(10451u, "event missing");
			array[46] = new CErrorMessage(10452u, "command cancelled");
			return array;
		}

		public override EPackages GetPackageId()
		{
			return EPackages.SystemInterface;
		}

		public override string GetUnitId()
		{
			return "CyleNor.Sensor.SystemInterface";
		}

		private CInternalErrorMessageTable()
		{
		}
	}
}
