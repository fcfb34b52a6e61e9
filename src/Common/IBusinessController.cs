namespace Renlaza.AVS.Common.Interfaces.Business.Console
{
    /// <summary>
    /// The business controller of the console.
    /// </summary>
    public interface IBusinessController
    {
        #region Methods

        /// <summary>
        /// Retries the connection after the link to the gateway dropped or could not be made.
        /// </summary>
        void RetryConnection();

        #endregion
    }
}
