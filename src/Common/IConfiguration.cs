namespace Renlaza.AVS.Common.Util
{
    /// <summary>
    /// The configuration of the console's connection.
    /// </summary>
    public interface IConfiguration
    {
        #region Properties

        /// <summary>
        /// Gets the SSL configuration.
        /// </summary>
        /// <value>The SSL configuration.</value>
        SSLConfig SSLConfig { get; }

        /// <summary>
        /// Gets the gateway configuration.
        /// </summary>
        /// <value>The gateway configuration.</value>
        GatewayConfig GatewayConfig { get; }

        /// <summary>
        /// Gets the proxy configuration.
        /// </summary>
        /// <value>The proxy configuration.</value>
        ProxyConfig ProxyConfig { get; }

        #endregion
    }
}
