/*
 * Names the main operations, with None as the zero default value.
 */
namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Main operations.
    /// </summary>
    public enum EMainOperation
    {
        None = 0,
        Dist = 1,
        Target = 2,
        Menu = 3,
    }
}
