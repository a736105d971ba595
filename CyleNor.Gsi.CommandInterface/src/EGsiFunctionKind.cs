/*
 * Function kinds for GET and POSIT, each stored as the ASCII code of its letter, so
 * GetFunctionValue can match a token character by casting back, as 'M' gives Measured.
 */
namespace CyleNor.Gsi.CommandInterface {
    public enum EGsiFunctionKind : byte
    {
        Measured = (byte)'M',
        Immediate = (byte)'I',
        AbsolutePolar = (byte)'A',
        RelativePolar = (byte)'R',
        RelativeLastMeasurement = (byte)'P',
        RelativeModel = (byte)'X'
    }
}
