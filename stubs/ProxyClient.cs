// Stand-in for the Xtra.Net proxy library, a paid library that no registry here serves: only the members
// that the project calls. It does the real work over a TCP connection to the proxy: an HTTP CONNECT with a
// Basic or NTLM login (NTLM messages made by .NET's NegotiateAuthentication), or SOCKS5 (RFC 1928, with the
// RFC 1929 user/password login).
namespace Xtra
{
    #region References

    using System;

    #endregion

    /// <summary>
    /// The outcome of an asynchronous method.
    /// </summary>
    public class AsyncMethodCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncMethodCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="asyncResult">The result of the asynchronous method.</param>
        public AsyncMethodCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.AsyncResult = asyncResult;
        }

        /// <summary>
        /// Gets the result to hand to the matching End method.
        /// </summary>
        /// <value>The async result.</value>
        public IAsyncResult AsyncResult { get; private set; }
    }
}

namespace Xtra.Net
{
    #region References

    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Xtra;

    #endregion

    /// <summary>
    /// The kind of proxy.
    /// </summary>
    public enum ProxyType
    {
        /// <summary>An HTTP proxy, through a CONNECT request.</summary>
        HttpConnect,

        /// <summary>A SOCKS5 proxy.</summary>
        Socks5
    }

    /// <summary>
    /// The login that an HTTP CONNECT carries.
    /// </summary>
    public enum ProxyHttpConnectAuthMethod
    {
        /// <summary>Basic login.</summary>
        Basic,

        /// <summary>NTLM login.</summary>
        NTLM
    }

    /// <summary>
    /// Opens a connection to a host through a proxy.
    /// </summary>
    public class ProxyClient
    {
        #region Attributes

        /// <summary>
        /// The socket to the proxy.
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// The tunnelled stream, set once the proxy has opened the tunnel.
        /// </summary>
        private Stream stream;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a connect attempt ends, well or not.
        /// </summary>
        public event EventHandler<AsyncMethodCompletedEventArgs> ConnectCompleted;

        #endregion

        #region Properties

        /// <summary>Gets or sets the receive timeout of the socket, in milliseconds.</summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>Gets or sets the send timeout of the socket, in milliseconds.</summary>
        public int SendTimeout { get; set; }

        /// <summary>Gets or sets the proxy host.</summary>
        public string ProxyHost { get; set; }

        /// <summary>Gets or sets the proxy port.</summary>
        public int ProxyPort { get; set; }

        /// <summary>Gets or sets the kind of proxy.</summary>
        public ProxyType ProxyType { get; set; }

        /// <summary>Gets or sets the domain of the NTLM login.</summary>
        public string Domain { get; set; }

        /// <summary>Gets or sets the user name; empty for no login.</summary>
        public string UserName { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }

        /// <summary>Gets or sets the login of an HTTP CONNECT.</summary>
        public ProxyHttpConnectAuthMethod AuthenticationMethod { get; set; }

        /// <summary>Gets a value indicating whether the tunnel is open.</summary>
        public bool Connected
        {
            get
            {
                return this.stream != null && this.tcpClient.Connected;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts connecting to the host through the proxy; <see cref="ConnectCompleted"/> tells when it ends.
        /// </summary>
        /// <param name="host">The host name.</param>
        /// <param name="port">The port.</param>
        /// <returns>The result to hand to <see cref="EndConnect"/>.</returns>
        public IAsyncResult BeginConnect(string host, int port)
        {
            this.tcpClient = new TcpClient();
            Task task = Task.Run(() => this.Connect(host, port));
            task.ContinueWith(completed => this.ConnectCompleted?.Invoke(this, new AsyncMethodCompletedEventArgs(completed)));
            return task;
        }

        /// <summary>
        /// Ends a connect attempt, raising its connect or proxy error.
        /// </summary>
        /// <param name="asyncResult">The result that <see cref="BeginConnect"/> gave.</param>
        public void EndConnect(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the tunnelled stream.
        /// </summary>
        /// <returns>The stream to the host.</returns>
        public Stream GetStream()
        {
            return this.stream;
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Disconnect()
        {
            this.tcpClient.Close();
        }

        /// <summary>
        /// Connects to the proxy and has it open the tunnel to the host.
        /// </summary>
        /// <param name="host">The host name.</param>
        /// <param name="port">The port.</param>
        private void Connect(string host, int port)
        {
            this.tcpClient.ReceiveTimeout = this.ReceiveTimeout;
            this.tcpClient.SendTimeout = this.SendTimeout;
            this.tcpClient.Connect(this.ProxyHost, this.ProxyPort);
            NetworkStream network = this.tcpClient.GetStream();

            if (this.ProxyType == ProxyType.Socks5)
            {
                this.Socks5(network, host, port);
            }
            else
            {
                this.HttpConnect(network, host + ":" + port);
            }

            this.stream = network;
        }

        /// <summary>
        /// Opens the tunnel with an HTTP CONNECT, logging in when a user name is set.
        /// </summary>
        /// <param name="network">The stream to the proxy.</param>
        /// <param name="target">The host and port.</param>
        private void HttpConnect(Stream network, string target)
        {
            string head;
            if (string.IsNullOrEmpty(this.UserName))
            {
                head = Request(network, target, null);
            }
            else if (this.AuthenticationMethod == ProxyHttpConnectAuthMethod.Basic)
            {
                head = Request(network, target, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.UserName + ":" + this.Password)));
            }
            else
            {
                // On Linux .NET makes NTLM messages only with its managed implementation.
                AppContext.SetSwitch("System.Net.Security.UseManagedNtlm", true);
                NetworkCredential credential = new NetworkCredential(this.UserName, this.Password, this.Domain);
                using (NegotiateAuthentication ntlm = new NegotiateAuthentication(new NegotiateAuthenticationClientOptions { Package = "NTLM", Credential = credential, TargetName = "HTTP/" + this.ProxyHost }))
                {
                    // Negotiate, then answer the proxy's challenge on the same connection.
                    head = Request(network, target, "NTLM " + ntlm.GetOutgoingBlob((string)null, out _));
                    Match challenge = Regex.Match(head, @"^Proxy-Authenticate:\s*NTLM\s+(\S+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    if (challenge.Success)
                    {
                        Match length = Regex.Match(head, @"^Content-Length:\s*(\d+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        network.ReadExactly(new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0]);
                        string answer = ntlm.GetOutgoingBlob(challenge.Groups[1].Value, out NegotiateAuthenticationStatusCode status);
                        head = Request(network, target, "NTLM " + (answer ?? throw new AuthenticationException("NTLM: " + status)));
                    }
                }
            }

            if (!Regex.IsMatch(head, @"^HTTP/\S+ 200\b"))
            {
                throw new IOException("The proxy refused the CONNECT: " + head.Split('\r')[0]);
            }
        }

        /// <summary>
        /// Sends a CONNECT request and reads the head of the answer.
        /// </summary>
        /// <param name="network">The stream to the proxy.</param>
        /// <param name="target">The host and port.</param>
        /// <param name="authorization">The Proxy-Authorization value, or <c>null</c>.</param>
        /// <returns>The status line and headers.</returns>
        private static string Request(Stream network, string target, string authorization)
        {
            string request = string.Format("CONNECT {0} HTTP/1.1\r\nHost: {0}\r\n", target);
            if (authorization != null)
            {
                request += "Proxy-Authorization: " + authorization + "\r\n";
            }

            network.Write(Encoding.ASCII.GetBytes(request + "\r\n"));
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int next = network.ReadByte();
                head.Append(next < 0 ? throw new IOException("The proxy closed the connection.") : (char)next);
            }

            return head.ToString();
        }

        /// <summary>
        /// Opens the tunnel through a SOCKS5 proxy, by host name, logging in when a user name is set.
        /// </summary>
        /// <param name="network">The stream to the proxy.</param>
        /// <param name="host">The host name.</param>
        /// <param name="port">The port.</param>
        private void Socks5(Stream network, string host, int port)
        {
            network.Write(string.IsNullOrEmpty(this.UserName) ? [5, 1, 0] : [5, 2, 0, 2]);
            byte[] reply = new byte[2];
            network.ReadExactly(reply);
            if (reply[1] == 2)
            {
                byte[] user = Encoding.UTF8.GetBytes(this.UserName), password = Encoding.UTF8.GetBytes(this.Password);
                network.Write([1, (byte)user.Length, .. user, (byte)password.Length, .. password]);
                network.ReadExactly(reply);
                if (reply[1] != 0)
                {
                    throw new AuthenticationException("The SOCKS5 proxy refused the login.");
                }
            }
            else if (reply[1] != 0)
            {
                throw new IOException("The SOCKS5 proxy accepts none of the offered logins.");
            }

            byte[] name = Encoding.ASCII.GetBytes(host);
            network.Write([5, 1, 0, 3, (byte)name.Length, .. name, (byte)(port >> 8), (byte)port]);
            byte[] answer = new byte[5];
            network.ReadExactly(answer);
            if (answer[1] != 0)
            {
                throw new IOException("The SOCKS5 proxy refused the CONNECT, reply " + answer[1]);
            }

            // The rest of the bound address (IPv4, IPv6 or a name whose length is answer[4]) and its port.
            network.ReadExactly(new byte[(answer[3] == 1 ? 3 : answer[3] == 4 ? 15 : answer[4]) + 2]);
        }

        #endregion
    }
}
