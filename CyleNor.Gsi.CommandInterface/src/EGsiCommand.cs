/*
 * Command kinds; GetCommandValue maps each accepted command word onto one of PowerOn through
 * Cface.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiCommand : int
    {
        Invalid = 0,
        PowerOn = 1,
        PowerOnSilent = 2,
        PowerOff = 3,
        Set = 4,
        Conf = 5,
        Put = 6,
        Get = 7,
        Posit = 8,
        Cface = 9
    }
}
