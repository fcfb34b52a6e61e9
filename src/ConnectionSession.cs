namespace Renlaza.AVS.Communication.Console
{
    #region References

    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    using Renlaza.AVS.Common.Interfaces.Business.Console;
    using Renlaza.AVS.Common.Interfaces.Communication.Console;
    using Renlaza.AVS.Common.Interfaces.Protocol.Console;
    using Renlaza.AVS.Common.Util;

    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using Microsoft.Practices.EnterpriseLibrary.Logging;

    using Xtra.Net;

    #endregion

    /// <summary>
    /// That class is used for encapsulated the connecion and messages transport.    
    /// </summary>
    public class ConnectionSession : IClientSession
    {
        #region Attributes

        /// <summary>
        /// Buffer size
        /// </summary>
        private int maxBuffer;

        /// <summary>
        /// the start message to be sent to the server.
        /// </summary>
        private string startMessage;

        /// <summary>
        /// Protocol interpreter.
        /// </summary>
        private IProtocolInterpreter protocolInterpreter;

        /// <summary>
        /// The configuration object.
        /// </summary>
        private IConfiguration configuration;

        /// <summary>
        /// The Client Certificates.
        /// </summary>
        private X509CertificateCollection clientCertificates;

        /// <summary>
        /// RemoteCertificateValidationCallback method
        /// </summary>
        private RemoteCertificateValidationCallback certValidationCallback;

        /// <summary>
        /// Establish a secure connection.
        /// </summary>
        private SecureConnectionResultsCallback connectionCallback;

        /// <summary>
        /// Specifies whether the certificate revocation list is checked during authentication.
        /// </summary>
        private bool checkCertificateRevocation;

        /// <summary>
        /// On Connected
        /// </summary>
        private AsyncCallback onConnected;

        /// <summary>
        /// OnAuthenticateAsClient
        /// </summary>
        private AsyncCallback onAuthenticateAsClient;

        /// <summary>
        /// tcpClient 
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// the proxy Client
        /// </summary>
        private ProxyClient proxyClient;

        /// <summary>
        /// The remote end point
        /// </summary>
        private IPEndPoint remoteEndPoint;

        /// <summary>
        /// Holds the boolean that indicates leaveStreamOpen
        /// </summary>
        private  bool leaveStreamOpen = true;

        /// <summary>
        /// Represents the stream
        /// </summary>
        private static Stream stream;

        /// <summary>
        /// Represents the stream writer.
        /// </summary>
        private static StreamWriter writer;

        /// <summary>
        /// The read buffer byte
        /// </summary>
        private static byte[] readBuffer; 

        /// <summary>
        /// Represents the remote Host name
        /// </summary>
        private string remoteHostName;

        /// <summary>
        /// The ssl protocol
        /// </summary>
        private SslProtocols protocols;

        /// <summary>
        /// The disposed Int
        /// </summary>
        private int disposed = 0;

        /// <summary>
        /// The decoder of the text that the gateway sends.
        /// </summary>
        private Decoder decoder;

        #endregion

        #region Properties       

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>the configuration.</value>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public IConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }

            set
            {
                this.configuration = value;
            }
        }

        /// <summary>
        /// Gets or sets Max buffer size
        /// </summary>
        /// <value>the buffer.</value>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public int MaxBuffer
        {
            get
            {
                return this.maxBuffer;
            }

            set
            {
                this.maxBuffer = value;
            }
        }

        /// <summary>
        /// Gets or sets the protocol interpreter object.
        /// </summary>
        /// <value>the protocol interpreter object.</value>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public IProtocolInterpreter ProtocolInterpreter
        {
            get
            {
                return this.protocolInterpreter;
            }

            set
            {
                this.protocolInterpreter = value;
            }
        }
       
        /// <summary>
        /// Gets or sets a value indicating whether [check certificate revocation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [check certificate revocation]; otherwise, <c>false</c>.
        /// </value>
        public bool CheckCertificateRevocation
        {
            get
            {
                return this.checkCertificateRevocation;
            }

            set
            {
                this.checkCertificateRevocation = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the connection.
        /// </summary>
        /// <param name="message">The start message.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public void StartConnection(string message)
        {
            // The start message is stored before anything else so that every connect path (plain,
            // proxied or TLS) sends the same text once the stream is ready; the earlier session is
            // closed first so its stream and sockets are released before new ones are created.
            try
            {
                this.startMessage = message;
                this.CloseConnection();

                this.PrepareConnection();
                // Connection always goes through the proxy client here, using the gateway host and
                // port from configuration.
                this.StartConnecting(this.Configuration.GatewayConfig.Host, this.Configuration.GatewayConfig.Port);
            }
            catch (Exception exception)
            {
                // On any setup failure the partial session is torn down and a retry is requested
                // from the business controller if no socket is connected; the policy result is not
                // used to rethrow here.
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");

                if (!this.Connected())
                {
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }
        }

        /// <summary>
        /// Prepares the callbacks, the TLS settings and the decoder that a connection uses.
        /// </summary>
        private void PrepareConnection()
        {
            this.onConnected = new AsyncCallback(OnConnected);

            // TLS settings are prepared only when SSL is enabled; the callbacks set here are
            // used later by OnConnected and proxyClient_ConnectCompleted when they wrap the
            // raw stream.
            if (this.Configuration.SSLConfig.Enable)
            {
                this.onAuthenticateAsClient = new AsyncCallback(OnAuthenticateAsClient);
                this.certValidationCallback = new RemoteCertificateValidationCallback(RejectCertificateErrorsCallback);
                // The handshake may negotiate TLS 1.2, 1.1 or 1.0; the server picks the
                // highest version both sides support.
                this.protocols = SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls;
                this.remoteHostName = this.Configuration.GatewayConfig.Host;

                // The host name is passed to the handshake as the target name for certificate
                // checks, so an empty value is rejected before any socket is opened.
                if (string.IsNullOrEmpty(this.remoteHostName))
                {
                    throw new ArgumentException("Value cannot be null or empty", "remoteHostName");
                }
            }

            this.connectionCallback = new SecureConnectionResultsCallback(this.OnClientConnectionAvailable);
            // Resetting the counter re-arms Dispose, which only does work on the first
            // increment after each reset; without this a second session would never close its
            // stream or sockets.
            this.disposed = 0;
            // One decoder per connection keeps a multi-byte UTF-8 character that is split across
            // two reads whole.
            this.decoder = Encoding.UTF8.GetDecoder();
        }

        /// <summary>
        /// Checks if the connection is established.
        /// </summary>
        /// <returns>A <paramref name="Boolean"/> value that indicates if the connection is stablished.</returns>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public bool Connected()
        {
            // Asks to Check socket Status.
            return (this.tcpClient != null && this.tcpClient.Connected) || (this.proxyClient != null && this.proxyClient.Connected);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public void CloseConnection()
        {
            // Dispose runs only once per session, so repeated calls still log but close nothing
            // further.
            this.Dispose();
            ConnectionSession.LogAction("[Stop Service]", "CloseConnection");
        }

        /// <summary>
        /// Sends the message to the server.
        /// </summary>
        /// <param name="message">The message to be sent to the server.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public void SendMessage(string message)
        {
            // Failures are routed through the communication policy, and the original exception is
            // rethrown only when the policy asks for it.
            try
            {
                this.WriteMessage(message);
            }
            catch (Exception exception)
            {
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");
                if (rethrow)
                {
                    throw exception;
                }
            }
        }
     
        /// <summary>
        /// Accepts client connection.
        /// </summary>
        /// <param name="remoteEndPoint">The remote end point.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public void StartConnecting(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
            {
                throw new ArgumentNullException("remoteEndPoint");
            }

            ConnectionSession.LogAction(string.Format("Client connecting to: {0}", remoteEndPoint), "StartConnecting");

            this.remoteEndPoint = remoteEndPoint;

            // A previous direct client is closed before a new one replaces it, so only one socket
            // is open on this path.
            if (this.tcpClient != null)
            {
                this.tcpClient.Close();
            }

            this.PrepareConnection();
            this.tcpClient = new TcpClient(remoteEndPoint.AddressFamily);
            this.tcpClient.BeginConnect(remoteEndPoint.Address, remoteEndPoint.Port, this.onConnected, null);
        }

        /// <summary>
        /// Called when the connection is stablished.
        /// </summary>
        /// <param name="result">The <paramref name="IAsyncResult"/> containing the connection state.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        private void OnConnected(IAsyncResult result)
        {
            try
            {
                // EndConnect raises a connect error, which the catch reports as a failed connection.
                this.tcpClient.EndConnect(result);

                // With SSL the start message is sent later, from OnClientConnectionAvailable after
                // the handshake; without SSL it is written here before reading starts.
                if (this.Configuration.SSLConfig.Enable)
                {
                    // The validation callback only accepts certificates with no policy errors;
                    // leaveStreamOpen keeps the underlying network stream alive when the SslStream
                    // is closed.
                    stream = this.certValidationCallback != null ? new SslStream(this.tcpClient.GetStream(), this.leaveStreamOpen, this.certValidationCallback) : new SslStream(this.tcpClient.GetStream(), this.leaveStreamOpen);

                    // Asks to Authenticate as a client from the Security streaming.
                    ((SslStream)stream).BeginAuthenticateAsClient(this.remoteHostName, this.clientCertificates, this.protocols, this.checkCertificateRevocation, this.onAuthenticateAsClient, stream);
                }
                else
                {
                    // Gets the networkstream.
                    stream = this.tcpClient.GetStream();
                    this.WriteMessage(this.startMessage);
                    // The buffer is sized from MaxBuffer; a zero or negative value would make
                    // every read return nothing or fail.
                    readBuffer = new byte[this.MaxBuffer];
                    
                    // Asks to validates if the stream is capable to be read.
                    if (stream.CanRead)
                    {
                        stream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(this.ReadCallback), stream);
                    }
                }
            }
            catch (Exception exception)
            {
                // The half-built stream is released before the failure is reported, so
                // OnClientConnectionAvailable never sees a stale stream.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                this.connectionCallback.Invoke(this, new SecureConnectionResults(exception));
            }
        }

        /// <summary>
        /// Start connecting to server stablishing a Socket connection with a proxy. 
        /// </summary>        
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        /// <param name="ipAddress">The ipAddress</param>
        /// <param name="port">The port</param>
        public void StartConnecting(string ipAddress, int port)
        {
            this.proxyClient = new ProxyClient();
            this.proxyClient.ConnectCompleted += this.proxyClient_ConnectCompleted;
            // Send and receive timeouts on the proxy socket are 15000 ms, that is 15 seconds.
            this.proxyClient.ReceiveTimeout = 15000;
            this.proxyClient.SendTimeout = 15000;
            this.proxyClient.ProxyHost = this.Configuration.ProxyConfig.Host;
            this.proxyClient.ProxyPort = this.Configuration.ProxyConfig.Port;

            // Define the proxyType
            this.proxyClient.ProxyType = this.Configuration.ProxyConfig.ProxyMode == ProxyMode.HTTP ? Xtra.Net.ProxyType.HttpConnect : Xtra.Net.ProxyType.Socks5;

            // Define the authNethod
            this.DefineAuthMethod();

            try
            {
                // BeginConnect returns at once; the outcome arrives in
                // proxyClient_ConnectCompleted, so only synchronous start errors reach the catch
                // below.
                this.proxyClient.BeginConnect(ipAddress, port);
            }
            catch (Exception exception)
            {
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");

                if (!this.Connected())
                {
                    // The 200 ms pause keeps a failing gateway from being hit in a tight retry
                    // loop.
                    Thread.Sleep(200);
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }
        }

        /// <summary>
        /// Defines the auth method to be applied based on the configuration.
        /// </summary>
        private void DefineAuthMethod()
        {            
            // Domain is cleared first because it decides the auth method at the end: empty means
            // Basic, anything else means NTLM.
            this.proxyClient.Domain = string.Empty;
            // A user written as DOMAIN\name splits into domain and user; only the first two parts
            // are used, so extra backslashes are dropped.
            if (this.Configuration.ProxyConfig.User.Contains("\\"))
            {
                string[] userParts = this.Configuration.ProxyConfig.User.Split('\\');
                this.proxyClient.Domain = userParts[0];
                this.proxyClient.UserName = userParts[1];
            }
            else if (this.Configuration.ProxyConfig.User.Contains("@"))
            {
                // A user written as name@domain splits the other way round; for example "bob@corp"
                // gives user "bob" and domain "corp".
                string[] userParts = this.Configuration.ProxyConfig.User.Split('@');
                this.proxyClient.Domain = userParts[1];
                this.proxyClient.UserName = userParts[0];
            }
            else
            {
                this.proxyClient.UserName = this.Configuration.ProxyConfig.User;
            }

            this.proxyClient.Password = this.Configuration.ProxyConfig.Password;
            this.proxyClient.AuthenticationMethod = this.proxyClient.Domain == string.Empty ? Xtra.Net.ProxyHttpConnectAuthMethod.Basic : Xtra.Net.ProxyHttpConnectAuthMethod.NTLM;
        }

        /// <summary>
        /// Proxies the client_ connect completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Xtra.AsyncMethodCompletedEventArgs</param>
        private void proxyClient_ConnectCompleted(object sender, Xtra.AsyncMethodCompletedEventArgs e)
        {
            try
            {
                // EndConnect raises any connect or proxy handshake error, which the catch turns
                // into a closed session and a retry.
                this.proxyClient.EndConnect(e.AsyncResult);

                // Once connected, the stream setup mirrors OnConnected: TLS waits for the
                // handshake, plain sends the start message and starts reading.
                if (this.proxyClient.Connected)
                {
                    if (this.Configuration.SSLConfig.Enable)
                    {
                        stream = this.certValidationCallback != null ? new SslStream(this.proxyClient.GetStream(), this.leaveStreamOpen, this.certValidationCallback) : new SslStream(this.proxyClient.GetStream(), this.leaveStreamOpen);

                        // Asks to Authenticate as a client from the Security streaming.
                        ((SslStream)stream).BeginAuthenticateAsClient(this.remoteHostName, this.clientCertificates, this.protocols, this.checkCertificateRevocation, this.onAuthenticateAsClient, stream);
                    }
                    else
                    {
                        // Gets the networkstream.
                        stream = this.proxyClient.GetStream();
                        this.WriteMessage(this.startMessage);
                        readBuffer = new byte[this.MaxBuffer];

                        // Asks to validates if the stream is capable to be read.
                        if (stream.CanRead)
                        {
                            stream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(this.ReadCallback), stream);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");

                if (!this.Connected())
                {
                    Thread.Sleep(200);
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }            
        }

        /// <summary>
        /// Method to write the messages on the stream.
        /// </summary>
        /// <param name="message">The Message.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        private void WriteMessage(string message)
        {
            try
            {
                // Asks to write from the Stream.
                writer = new StreamWriter(stream);
                writer.WriteLine(message);
                writer.Flush();
                LogSendMessage(message);
            }
            catch (Exception exception)
            {
                // A write failure closes the whole session, so the caller learns of it only
                // through Connected and the policy, not through an exception.
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");
            }
        }

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        private void WriteMessage(byte[] message)
        {
            try
            {
                // Asks to write from the Stream.
                stream.Write(message, 0, message.Length);
                stream.Flush();
            }
            catch (Exception exception)
            {
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");

                if (!this.Connected())
                {
                    Thread.Sleep(200);
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }
        }

        /// <summary>
        /// Called when new data is readed in the network before reading.
        /// </summary>
        /// <param name="ar">The <paramref name="IAsyncResult"/> containing the read state.</param>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        private void ReadCallback(IAsyncResult ar)
        {
            // The stream travels in AsyncState so the read loop keeps using the stream it started
            // on.
            Stream srmStream = (Stream)ar.AsyncState;
            int numberOfBytesRead = -1;

            try
            {
                // Asks to read from the Stream.
                ConnectionSession.LogAction("Reading data from the server.", "ReadCallback");
                numberOfBytesRead = srmStream.EndRead(ar);
                char[] chars = new char[this.decoder.GetCharCount(readBuffer, 0, numberOfBytesRead)];

                this.decoder.GetChars(readBuffer, 0, numberOfBytesRead, chars, 0);

                StringBuilder receivedText = new StringBuilder();
                receivedText.Append(chars);

                // A zero-byte read means the server closed its side; the handler is told of the
                // disconnect and a reconnect is asked for instead of reading again.
                if (numberOfBytesRead != 0)
                {
                    // Informs the protocol interpreter that a new message is sent.
                    ConnectionSession.LogMessageReceive(string.Format("[Server say]: {0}", receivedText.ToString()));
                    this.ProtocolInterpreter.ProcessMessage(receivedText.ToString());
                    // The next read is queued only after the current chunk is handled, so chunks
                    // reach ProcessMessage in arrival order.
                    srmStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(this.ReadCallback), srmStream);
                }
                else
                {
                    // Informs the protocol interpreter when the server closed the connection.
                    this.ProtocolInterpreter.ProcessMessage(ProtocolKeys.ClientDisconnected);
                    Thread.Sleep(200);
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }
            catch (Exception exception)
            {
                this.CloseConnection();
                bool rethrow = ExceptionPolicy.HandleException(exception, "CommunicationPolicy");

                if (!this.Connected())
                {
                    Thread.Sleep(200);
                    this.ProtocolInterpreter.BusinessController.RetryConnection();
                }
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ConnectionSession"/>.
        /// </summary>
        /// <permission cref="T:System.Security.PermissionSet">Public</permission>
        public void Dispose()
        {
            // Ensure Dispose function is thread-safe. Only one thread can
            // enter that function.
            if (Interlocked.Increment(ref this.disposed) == 1)
            {
                // Closes the stream.
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }

                // Closes the socket stablished in connection.
                if (this.tcpClient != null)
                {
                    this.tcpClient.Close();
                    this.tcpClient = null;
                }

                // Closes the socket stablished in connection with proxy.
                if (this.proxyClient != null)
                {
                    this.proxyClient.Disconnect();
                    this.proxyClient = null;
                }
            }
        }

        /// <summary>
        /// Validates the server certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns><c>true</c> if validate the Server certificate; otherwise, <c>false</c>.</returns>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error rejects the certificate; chain statuses are logged one per line to
            // show why.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                ConnectionSession.LogAction(string.Format("IgnoreCertificateErrorsCallback: {0}", sslPolicyErrors), "ValidateServerCertificate");
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 && chain != null)
                {
                    foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        ConnectionSession.LogAction("\t" + chainStatus.Status, "ValidateServerCertificate");
                    }
                }
            }

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Ons the authenticate as client.
        /// </summary>
        /// <param name="result">The Async Result</param>
        private void OnAuthenticateAsClient(IAsyncResult result)
        {
            try
            {
                ((SslStream)stream).EndAuthenticateAsClient(result);
                this.connectionCallback.Invoke(this, new SecureConnectionResults((SslStream)stream));
            }
            catch (Exception exception)
            {
                this.CloseConnection();
                this.connectionCallback.Invoke(this, new SecureConnectionResults(exception));
            }
        }

        /// <summary>
        /// Called when the connection is secured.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="args">The <paramref name="SecureConnectionResults"/> containing the secure state.</param>
        private void OnClientConnectionAvailable(object sender, SecureConnectionResults args)
        {
            // An exception result only tears down and reports a disconnect when the policy asks to
            // rethrow; otherwise the error is just handled by the policy.
            if (args.AsyncException != null)
            {
                bool rethrow = ExceptionPolicy.HandleException(args.AsyncException, "CommunicationPolicy");

                if (rethrow)
                {
                    // Close any connection or object.
                    if (stream != null)
                    {
                        stream.Close();
                    }

                    if (this.tcpClient != null)
                    {
                        this.tcpClient.Close();
                    }

                    if (this.proxyClient != null)
                    {
                        this.proxyClient.Disconnect();
                    }
                    
                    // Informs the protocol interpreter when the server closed the connection.
                    this.ProtocolInterpreter.ProcessMessage(ProtocolKeys.ClientDisconnected);
                }
            }
            else
            {
                // The authenticated SslStream replaces the shared stream, so writes and reads from
                // here on are encrypted.
                stream = args.SecureStream;
                ConnectionSession.LogAction("Client Connection secured: " + ((SslStream)stream).IsAuthenticated, "OnClientConnectionAvailable");

                // Send Message
                this.WriteMessage(this.startMessage);
                readBuffer = new byte[this.MaxBuffer];

                if (stream.CanRead)
                {
                    stream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(this.ReadCallback), stream);
                }
            }
        }

        /// <summary>
        /// Callback that logs certificate errors and accepts only error-free certificates.
        /// </summary>
        /// <param name="sender">The Object sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns><c>true</c> if the certificate has no errors; otherwise, <c>false</c>.</returns>
        private static bool RejectCertificateErrorsCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Log errors
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                ConnectionSession.LogAction(string.Format("IgnoreCertificateErrorsCallback: {0}", sslPolicyErrors), "IgnoreCertificateErrorsCallback");
                // Chain statuses are joined into one line with a trailing comma and space, for
                // example "UntrustedRoot, RevocationStatusUnknown, ".
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 && chain != null)
                {
                    string statusError = string.Empty;
                    foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        statusError += chainStatus.Status + ", ";
                    }

                    ConnectionSession.LogAction(string.Format("StatusError: {0}", statusError), "IgnoreCertificateErrorsCallback");
                }
            }

            // Only certificates with no policy errors are accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Log Message Receive
        /// </summary>
        /// <param name="szData">the SzData</param>
        private static void LogMessageReceive(string szData)
        {
                System.Console.WriteLine(szData);
                // Received text goes to the "Receive" category with priority 4 and event id 101,
                // alongside the "Debugging" and "Sender" categories used elsewhere.
                Logger.Write(szData, "Receive", 4, 101, System.Diagnostics.TraceEventType.Information, "ReadCallback");
        }

        /// <summary>
        /// Log LogAction
        /// </summary>
        /// <param name="message">the message</param>
        /// <param name="where">the Where</param>
        private static void LogAction(string message, string where)
        {
            System.Console.WriteLine(message);
            Logger.Write(message, "Debugging", 4, 101, System.Diagnostics.TraceEventType.Information, where);
        }

        /// <summary>
        /// Logs the send message.
        /// </summary>
        /// <param name="message">the Message</param>
        private void LogSendMessage(string message)
        {
            // A new line is put in front so each outgoing message starts on its own line in the
            // console output.
            string messageToSend = string.Format("{0}[User]: {1}", Environment.NewLine, message);
            System.Console.WriteLine(messageToSend);
            Logger.Write(messageToSend, "Sender", 4, 101, System.Diagnostics.TraceEventType.Information, "SendMessage");
        }
        #endregion
   }
}
