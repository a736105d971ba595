/*
 * Numeric return codes carried in responses; InstrumentBusy (100) is sent with a warning when the
 * state machine cannot take a command.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiReturnCode : int
    {
        Ok = 0,
        InstrumentBusy = 100,
        InvalidCommand = 127,
        BatteryLow = 112,
        InitializationError = 117,
        TemperatureOutOfRange = 119,
        EdmError = 139,
        CollimationError = 144,
        InstrumentUnstable = 158,
        PositionOutOfRange = 182,
        MotorizationError = 190,
        DataError = 191,
        GeneralError = 194
    }
}
