namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// The interface.
    /// </summary>
    public interface IExceptionStringResolverInterface
    {
        /// <summary>
        /// The resolve.
        /// </summary>
        /// <param name="unitID">
        /// The unit id.
        /// </param>
        /// <param name="exceptionID">
        /// The exception id.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string Resolve(string unitID, uint exceptionID);
    }
}
