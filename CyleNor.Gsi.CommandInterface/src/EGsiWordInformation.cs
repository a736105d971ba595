/*
 * Enumerations for the parts of a GSI word and their coded values.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiWordInformation
    {
        BlockHeader = 0,
        WordIndex = 1,
        NoSignificance = 3,
        AutoIndexInformation = 4,
        InputMode = 5,
        Unit = 6,
        Sign = 7,
        Data16 = 8,
        WordSeparator = 24
    }

    public enum EGsiAutoIndexInfo
    {
        Undefined = -1,
        Off = 0,
        Operating = 3
    }

    public enum EGsiInputMode
    {
        Undefined = -1,
        OriginalMeasured = 0,
        ManualInput = 1,
        MeasuredHzCorrected = 2,
        MeasuredHzUncorrected = 3,
        SpecialFunction = 4
    }
    
    /// <summary>
    /// CGsiToken.GetUnitValue maps a PUT unit number onto these members: 2 becomes Gon, while 4
    /// raises IdeInvalidUnit.
    /// </summary>
    public enum EGsiUnit
    {
        Meter = 0,
        Feet = 1,
        Gon = 2,
        DegreeDecimal = 3
    }
}
