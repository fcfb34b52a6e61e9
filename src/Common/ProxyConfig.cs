namespace Renlaza.AVS.Common.Util
{
    /// <summary>
    /// The proxy section of the configuration.
    /// </summary>
    public class ProxyConfig
    {
        #region Attributes

        /// <summary>
        /// The proxy host.
        /// </summary>
        private string host;

        /// <summary>
        /// The proxy port.
        /// </summary>
        private int port;

        /// <summary>
        /// The kind of proxy.
        /// </summary>
        private ProxyMode proxyMode;

        /// <summary>
        /// The proxy user.
        /// </summary>
        private string user = string.Empty;

        /// <summary>
        /// The proxy password.
        /// </summary>
        private string password = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the proxy host.
        /// </summary>
        /// <value>The proxy host.</value>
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
        /// Gets or sets the proxy port.
        /// </summary>
        /// <value>The proxy port.</value>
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

        /// <summary>
        /// Gets or sets the kind of proxy.
        /// </summary>
        /// <value>The proxy mode.</value>
        public ProxyMode ProxyMode
        {
            get
            {
                return this.proxyMode;
            }

            set
            {
                this.proxyMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the proxy user, written name, DOMAIN\name or name@domain; empty for none.
        /// </summary>
        /// <value>The proxy user.</value>
        public string User
        {
            get
            {
                return this.user;
            }

            set
            {
                this.user = value;
            }
        }

        /// <summary>
        /// Gets or sets the proxy password.
        /// </summary>
        /// <value>The proxy password.</value>
        public string Password
        {
            get
            {
                return this.password;
            }

            set
            {
                this.password = value;
            }
        }

        #endregion
    }
}
