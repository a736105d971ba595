/*
 * Identifies the room-scan application and decides which measurement files it may open: a file
 * tagged with this application's own identifier or with the literal "DISTO" is accepted, and any
 * other identifier is refused.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.RoomScan
{
    public class CAppRoomScan : IApplication
    {
        private const string _ApplicationID = "ROOMSCAN";
        private const string _ApplicationName = "application.room_scan";

        public string ApplicationID
        {
            get { return CAppRoomScan._ApplicationID; }
        }

        public string ApplicationName
        {
            get { return CAppRoomScan._ApplicationName; }
        }

        public bool IsMeasurementApplication
        {
            get { return true; }
        }

        public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
        {
            // The comparison is exact, case-sensitive string equality, so a file whose identifier
            // is null or differs only in letter case is refused.
            string fileAppId = p_MeasurementFile.ApplicationId;

            if (fileAppId == "DISTO")
                return true;
            else if (fileAppId == _ApplicationID)
                return true;

            return false;
        }
    }
}
