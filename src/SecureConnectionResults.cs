namespace Renlaza.AVS.Communication.Console
{
    #region References
    using System.Net.Security;
    using Renlaza.AVS.Common.Interfaces.Communication;
    #endregion

    /// <summary>
    /// Represents the result received form Servers Socketasync event.
    /// </summary>
    public class SecureConnectionResults
    {
        #region Attributes
        /// <summary>
        /// Represents a <see cref="ISocketPacket"/>
        /// </summary>
        private ISocketPacket client;

        /// <summary>
        /// Represents a SSL Security Stream.   
        /// </summary>
        private System.Net.Security.SslStream secureStream;

        /// <summary>
        /// Represents an asynchronous Exepption.
        /// </summary>
        private System.Exception asyncException;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SecureConnectionResults"/> class.
        /// </summary>
        /// <param name="client">Represents a <see cref="ISocketPacket"/></param>
        /// <permission cref="T:System.Security.PermissionSet">Internal</permission>
        internal SecureConnectionResults(ISocketPacket client)
        {
            // Only one of the three fields is set per instance; the others stay null, so callers
            // tell the outcome apart by which property is non-null.
            this.client = client;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureConnectionResults"/> class.
        /// </summary>
        /// <param name="secureStream">A SSL Security Stream</param>
        /// <permission cref="T:System.Security.PermissionSet">Internal</permission>
        internal SecureConnectionResults(SslStream secureStream)
        {
            // Set after a successful TLS handshake; the receiver uses it as the stream for all
            // further traffic.
            this.secureStream = secureStream;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureConnectionResults"/> class.
        /// </summary>
        /// <param name="exception">Represents an asynchronous Exepption.</param>
        /// <permission cref="T:System.Security.PermissionSet">Internal</permission>
        internal SecureConnectionResults(System.Exception exception)
        {
            // Set when connecting or authenticating failed; a non-null value is what
            // OnClientConnectionAvailable checks first.
            this.asyncException = exception;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <value>The client</value>
        public ISocketPacket Client
        {
            get
            {
                return this.client;
            }
        }

        /// <summary>
        /// Gets the secure stream.
        /// </summary>
        /// <value>The secure stream</value>
        public SslStream SecureStream
        {
            get
            {
                return this.secureStream;
            }
        }

        /// <summary>
        /// Gets the async exception.
        /// </summary>
        /// <value>The async exception</value>
        public System.Exception AsyncException
        {
            get
            {
                return this.asyncException;
            }
        }
        #endregion
    }
}
