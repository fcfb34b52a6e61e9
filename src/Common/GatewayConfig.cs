namespace Renlaza.AVS.Common.Util
{
    /// <summary>
    /// The gateway section of the configuration.
    /// </summary>
    public class GatewayConfig
    {
        #region Attributes

        /// <summary>
        /// The gateway host.
        /// </summary>
        private string host;

        /// <summary>
        /// The gateway port.
        /// </summary>
        private int port;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the gateway host, also the name its TLS certificate is checked against.
        /// </summary>
        /// <value>The gateway host.</value>
        public string Host
        {
            get
            {
                return this.host;
            }

            set
            {
                this.host = value;
            }
        }

        /// <summary>
        /// Gets or sets the gateway port.
        /// </summary>
        /// <value>The gateway port.</value>
        public int Port
        {
            get
            {
                return this.port;
            }

            set
            {
                this.port = value;
            }
        }

        #endregion
    }
}
