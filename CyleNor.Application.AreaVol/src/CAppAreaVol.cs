namespace CyleNor.Application.AreaVol
{
  using CyleNor.Application.Common;
  using CyleNor.GeoModel.Common;

  public class CAppAreaVol : IApplication
  {
    private const string _ApplicationID = "AREAVOL";
    private const string _ApplicationName = "application.areavol";

    /// <summary>
    /// Gets the application ID.
    /// </summary>
    /// <value>The application ID.</value>
    public string ApplicationID { get { return _ApplicationID; } }

    /// <summary>
    /// Gets the application name.
    /// </summary>
    /// <value>The application name.</value>
    public string ApplicationName { get { return _ApplicationName; } }

    public bool IsMeasurementApplication { get { return true; } }

    /// <summary>
    /// Determines whether opening the specified measurement file is allowed.
    /// </summary>
    /// <param name="p_MeasurementFile">The measurement file to check.</param>
    /// <returns>
    /// <c>true</c> if opening the specified measurement file is allowed; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
    {
      return p_MeasurementFile.ApplicationId == "DISTO";
    }
  }
}
