// Stand-in for the maker's licence key engine (CyleNor.Core.LicenseKey), which can't be had: it always refuses.
using System;

namespace CyleNor.Core.LicenseKey
{
  /// <summary>
  /// Licence key engine stand-in: no key is ever valid and no special key is handed out.
  /// </summary>
  public class CKeyEngine : IDisposable
  {
    /// <summary>
    /// Checks a licence key for a licence number and a sensor number: always refuses.
    /// </summary>
    public bool IsValid(string p_LicenseKey, string p_LicenseNumber, string p_SensorNumber, int p_Option)
    {
      return false;
    }

    /// <summary>
    /// Returns the key of a special licence: none is handed out (null matches no typed key).
    /// </summary>
    public string GetSpecialLicenseKey(ESpecialLicense p_SpecialLicense)
    {
      return null;
    }

    public void Dispose()
    {
    }
  }
}
