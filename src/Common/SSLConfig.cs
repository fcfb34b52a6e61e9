namespace Renlaza.AVS.Common.Util
{
    /// <summary>
    /// The SSL section of the configuration.
    /// </summary>
    public class SSLConfig
    {
        #region Attributes

        /// <summary>
        /// Whether the connection to the gateway goes over TLS.
        /// </summary>
        private bool enable;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the connection to the gateway goes over TLS.
        /// </summary>
        /// <value><c>true</c> if TLS is on; otherwise, <c>false</c>.</value>
        public bool Enable
        {
            get
            {
                return this.enable;
            }

            set
            {
                this.enable = value;
            }
        }

        #endregion
    }
}
