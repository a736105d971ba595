using CyleNor.Sensor.HardwareInterface;
namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// Tokenkinds <seealso cref="CToken"/>
    /// </summary>
    public enum ETokenKind
    {
        /// <summary>
        /// A command.
        /// </summary>
        cmd,
        /// <summary>
        /// An 'OK' answer (acknowledgment).
        /// </summary>
        ok,
        /// <summary>
        /// An error answer.
        /// </summary>
        error,
        /// <summary>
        /// Termination of a command / answer.
        /// </summary>
        trm,
        /// <summary>
        /// A real value token.
        /// </summary>
        real,
        /// <summary>
        /// A string token.
        /// </summary>
        str,
        /// <summary>
        /// An integer value token.
        /// </summary>
        integer,
        /// <summary>
        /// Separator.
        /// </summary>
        sep
    };
}
