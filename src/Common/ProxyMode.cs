namespace Renlaza.AVS.Common.Util
{
    /// <summary>
    /// The kind of proxy that the connection goes through.
    /// </summary>
    public enum ProxyMode
    {
        /// <summary>
        /// An HTTP proxy, through a CONNECT request.
        /// </summary>
        HTTP,

        /// <summary>
        /// A SOCKS5 proxy.
        /// </summary>
        SOCKS5
    }
}
