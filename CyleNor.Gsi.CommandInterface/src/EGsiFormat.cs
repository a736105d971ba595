/*
 * Response encodings; CGsiSender creates its response builder with GSI16.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiFormat : int
    {
        GSI8 = 0,
        GSI16 = 1
    }
}
