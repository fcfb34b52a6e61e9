namespace Renlaza.AVS.Common.Interfaces.Protocol.Console
{
    #region References

    using Renlaza.AVS.Common.Interfaces.Business.Console;

    #endregion

    /// <summary>
    /// Interprets the messages that the gateway sends to the console.
    /// </summary>
    public interface IProtocolInterpreter
    {
        #region Properties

        /// <summary>
        /// Gets the business controller that is asked to retry the connection.
        /// </summary>
        /// <value>The business controller.</value>
        IBusinessController BusinessController { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Processes a message received from the gateway, or <see cref="ProtocolKeys.ClientDisconnected"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        void ProcessMessage(string message);

        #endregion
    }
}
