namespace CyleNor.Application.UserCalibration
{
    /// <summary>
    /// This class represents the calibration application
    /// </summary>
    public class CAppUserCalibration : CyleNor.Application.Common.IApplication
    {
        private const string _ApplicationID = "USERCALIBRATION";
        private const string _ApplicationName = "application.usercalibration";

        /// <summary>
        /// Default ctor
        /// </summary>
        public CAppUserCalibration()
        {
            // Nothing to do
        }

        /// <summary>
        /// Fixed and system unique identifier of this application
        /// </summary>
        public string ApplicationID { get { return _ApplicationID; } }

        /// <summary>
        /// Fixed and system unique name identifier of this application
        /// </summary>
        public string ApplicationName { get { return _ApplicationName; } }

        /// <summary>
        /// Specifies that user calibration does not represent a measurement process
        /// </summary>
        public bool IsMeasurementApplication { get { return false; } }

        /// <summary>
        /// User calibration represents no measurement process, so no file belongs to this application
        /// </summary>
        /// <param name="p_MeasurementFile">Unused</param>
        /// <returns>Always false</returns>
        public bool IsMeasurementFileOpenAllowed(CyleNor.GeoModel.Common.CMeasurementFile p_MeasurementFile) { return false; }
    }
}
