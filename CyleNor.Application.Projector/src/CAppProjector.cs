/*
 * Describes the projector application to the host through IApplication. It exposes a fixed
 * identifier and name key, marks itself as a measurement application, and opens only measurement
 * files stamped with its own identifier.
 */
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.GeoModel.Common;
using System;

namespace CyleNor.Application.Projector
{
    public class CAppProjector : IApplication
    {
        #region Constructors

        public CAppProjector()
        { }

        #endregion

        #region Constantes

        private const string _ApplicationID = "PROJECTOR";
        private const string _ApplicationName = "application.projector";

        #endregion

        #region IApplication Members

        public string ApplicationID { get { return _ApplicationID; } }

        public string ApplicationName { get { return _ApplicationName; } }

        public bool IsMeasurementApplication { get { return true; } }

        public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
        {
            // Uses plain string equality, so the match is case-sensitive. A file whose
            // ApplicationId is null or was set by another application is refused;
            // CProjectorController.Activate writes "PROJECTOR" into the file, which makes this
            // check pass.
            string applicationId = p_MeasurementFile.ApplicationId;
            return applicationId == _ApplicationID;
        }
        #endregion
    }
}
