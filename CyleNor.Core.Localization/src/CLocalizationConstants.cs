/*
 * Paired plain-ASCII and Unicode spellings of the same signs and unit symbols, so text can use
 * whichever form its output supports.
 */
namespace CyleNor.Core.Localization
{
  public struct CLocalizationConstants
  {
    public const string AsciiPlusMinus = "+/-";
    public const string UnicPlusMinus = "±";
    public const string AsciiPlus = "+";
    public const string AsciiMinus = "-";
    /// <summary>
    /// This is the Unicode minus sign (U+2212), not the hyphen-minus used by AsciiMinus.
    /// </summary>
    public const string UnicMinus = "−";
    public const string AsciiGrad = "deg";
    public const string UnicGrad = "°";
    /// <summary>
    /// These are bare superscript marks; the unit constants below already include them.
    /// </summary>
    public const string UnicCubic = "³";
    public const string AsciiCubicMeter = "m3";
    public const string UnicCubicMeter = "m³";
    public const string AsciiCubicFeet = "ft3";
    public const string UnicCubicFeet = "ft³";
    public const string AsciiCubicYard = "yd3";
    public const string UnicCubicYard = "yd³";
    public const string UnicSquare = "²";
    public const string AsciiSquareMeter = "m2";
    public const string UnicSquareMeter = "m²";
    public const string AsciiSquareFeet = "ft2";
    public const string UnicSquareFeet = "ft²";
    public const string AsciiSquareYard = "yd2";
    public const string UnicSquareYard = "yd²";

    /// <summary>
    /// The inch and foot marks use plain ASCII quote characters and have no Unicode counterpart
    /// here.
    /// </summary>
    public const string InchSymbol = "\"";
    public const string FootSymbol = "'";
    public const string FractionSymbol = "/";

  }
}
