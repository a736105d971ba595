using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.ProjectManager
{
    /// <summary>
    /// Common folder categories
    /// </summary>
    enum ECommonFolder
    {
        Export,
        Import,
        Update,
        License
    }

    /// <summary>
    /// IApplication implementation for Project Manager Tab
    /// </summary>
    public class CAppProjectManager : IApplication
    {

        /// <summary>
        /// Application's unique identifier
        /// </summary>
        private const string _ApplicationID = "PROJECTMANAGER";
        public string ApplicationID { get { return _ApplicationID; } }

        /// <summary>
        /// Application's name with a localization resource key format. It must be found in localization resource files.
        /// </summary>
        private const string _ApplicationName = "application.project_manager";
        public string ApplicationName { get { return _ApplicationName; } }

        public bool IsMeasurementApplication { get { return false; } }
        /// <summary>
        /// This application can't be used to open measurement files.
        /// </summary>
        /// <param name="p_MeasurementFile">reference to the measurement file that has been requested to be opened</param>
        /// <returns>Always returns false</returns>
        public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
        {
            return false;
        }
    }
}
