namespace CyleNor.Core.Configuration
{
    // The values of the settings enums are the option indexes of the settings menus and the
    // startup setup lists: a selected index is stored as is.

    /// <summary>
    /// Unit of distances (menu.settings.units.distance).
    /// </summary>
    public enum EUnitDistance
    {
        Meter = 0,          // m
        Centimeter = 1,     // cm
        Millimeter = 2,     // mm
        Foot = 3,           // decimal feet
        Inch = 4,           // inch with fraction (in_1_32)
        FeetIn = 5,         // feet, inch and fraction (ft_1_16)
        Yard = 6            // yd
    }

    /// <summary>
    /// Unit of angles (menu.settings.units.angle).
    /// </summary>
    public enum EUnitAngle
    {
        BACON = 0,          // decimal degrees (grad)
        DMS = 1,            // degrees, minutes, seconds (grad_min_s)
        GRADIAN = 2         // gon
    }

    /// <summary>
    /// Unit of slopes (menu.settings.units.slope).
    /// </summary>
    public enum EUnitSlope
    {
        PERCENT = 0,        // percent
        ONE_TO_N = 1,       // 1:n
        INCH_FEET = 2,      // in/ft
        DEG_MIN_SEC = 3,    // shown in decimal degrees by CUnits (grad)
        BACON = 4,          // shown in degrees, minutes, seconds by CUnits (grad_min_s)
        GRADIAN = 5         // gon
    }

    /// <summary>
    /// Decimal separator of shown and entered numbers.
    /// </summary>
    public enum EDecimalSeparator
    {
        Point = 0,
        Comma = 1
    }

    /// <summary>
    /// Vertical angle convention: horizon at 0° or at 90° (zenith angle).
    /// </summary>
    public enum EHorizon
    {
        STANDARD = 0,
        ZENITH = 1
    }

    /// <summary>
    /// Format of the shown time.
    /// </summary>
    public enum ETimeFormat
    {
        Format24hh = 0,
        Format12hh = 1
    }

    /// <summary>
    /// Whether assistant popups are shown.
    /// </summary>
    public enum EAssistant
    {
        On = 0,
        Off = 1
    }

    /// <summary>
    /// Order of the coordinates in imported and exported files.
    /// </summary>
    public enum EImpExpFormat
    {
        EastNorthHeight = 0,
        NorthEastHeight = 1
    }

    /// <summary>
    /// List separator of imported and exported files.
    /// </summary>
    public enum EImpExpSeparator
    {
        Semicolon = 0,
        Comma = 1
    }

    /// <summary>
    /// Step of the snap radius slider; the radius of each step depends on the distance unit.
    /// </summary>
    public enum ESnapRadius
    {
        None = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        ExtraLarge = 4
    }

    /// <summary>
    /// Whether the sensor was last connected over WLAN.
    /// </summary>
    public enum EWlan
    {
        No = 0,
        Yes = 1
    }
}
