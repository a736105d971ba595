// Stand-in for the maker's licence key engine (CyleNor.Core.LicenseKey), which can't be had: it always refuses.
namespace CyleNor.Core.LicenseKey
{
  /// <summary>
  /// Special licences the key engine knows.
  /// </summary>
  public enum ESpecialLicense
  {
    DeleteLicenses,
    MetricUnits
  }
}
