namespace Renlaza.AVS.Common.Interfaces.Protocol.Console
{
    /// <summary>
    /// The keys that the communication layer hands to the protocol interpreter.
    /// </summary>
    public static class ProtocolKeys
    {
        #region Attributes

        /// <summary>
        /// Handed to <see cref="IProtocolInterpreter.ProcessMessage"/> when the link to the gateway drops.
        /// </summary>
        public const string ClientDisconnected = "ClientDisconnected";

        #endregion
    }
}
