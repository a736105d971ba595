/*
 * Identifies the Disto application to the shared application framework through IApplication. It
 * reports a fixed ID and name and declares itself a measurement application. It accepts a
 * measurement file only when the file's application ID matches its own.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Disto
{
    /// <summary>
    /// Application Disto.
    /// This integrates all the components needed for running this application on the embedded system.
    /// </summary>
    public class CAppDisto : IApplication
    {
        private const string _ApplicationID = "DISTO";
        private const string _ApplicationName = "application.disto";

        public CAppDisto()
        {
        }

        #region IApplication Members

        public String ApplicationID
        {
            get
            {
                return _ApplicationID;
            }
        }

        public String ApplicationName
        {
            get
            {
                return _ApplicationName;
            }
        }

        public bool IsMeasurementApplication
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so a file tagged with any other ID is
        /// refused.
        /// </summary>
        public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
        {
            return p_MeasurementFile.ApplicationId == _ApplicationID;
        }

        #endregion
    }
}
