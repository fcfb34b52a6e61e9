namespace Renlaza.AVS.Common.Interfaces.Communication.Console
{
    #region References

    using System;

    #endregion

    /// <summary>
    /// A client session that connects to the gateway and carries the messages of the console.
    /// </summary>
    public interface IClientSession : IDisposable
    {
        #region Methods

        /// <summary>
        /// Starts the connection and sends the start message once it is established.
        /// </summary>
        /// <param name="message">The start message.</param>
        void StartConnection(string message);

        /// <summary>
        /// Checks if the connection is established.
        /// </summary>
        /// <returns><c>true</c> if the connection is established; otherwise, <c>false</c>.</returns>
        bool Connected();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Sends the message to the server.
        /// </summary>
        /// <param name="message">The message to be sent to the server.</param>
        void SendMessage(string message);

        #endregion
    }
}
