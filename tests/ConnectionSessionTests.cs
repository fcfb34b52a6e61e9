/*
 * Tests run ConnectionSession end to end over loopback. Each test builds a session with Session,
 * pointing at the shared proxy fixture or at a TcpListener it opens itself, then checks what a
 * gateway reads and what the interpreter receives. Exchange is the common success path: start,
 * read the start line at the gateway, answer WELCOME, then check that a PING from the session
 * arrives. ReadLogin, Challenge, Pair and Field act as a minimal HTTP proxy that reports the login
 * it received, speaking just enough NTLM to draw the client's second message. Failure tests
 * instead wait for ProtocolKeys.ClientDisconnected or for the interpreter's retry count to rise.
 */
namespace Renlaza.AVS.Communication.Console.Tests
{
    #region References

    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Renlaza.AVS.Common.Interfaces.Protocol.Console;
    using Renlaza.AVS.Common.Util;

    using Xunit;

    #endregion

    /// <summary>
    /// ConnectionSession as its caller joins it. The session keeps its stream in static fields, so these
    /// tests stay in one class and never run in parallel.
    /// </summary>
    public class ConnectionSessionTests : IClassFixture<Proxies>
    {
        private readonly Proxies proxies;

        /// <summary>
        /// xUnit makes a new instance of this class for each test, so the interpreter and gateway
        /// are new each time, and waits and retry counts never carry over between tests.
        /// </summary>
        private readonly Interpreter interpreter = new Interpreter();

        private readonly Gateway gateway = new Gateway();

        public ConnectionSessionTests(Proxies proxies) => this.proxies = proxies;

        [Fact]
        public void HttpProxyWithBasicLoginCarriesMessages()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret");
            this.Exchange(() => session.StartConnection("HELLO"), "HELLO", session);
        }

        [Fact]
        public void Socks5ProxyWithLoginCarriesMessages()
        {
            using ConnectionSession session = this.Session(ProxyMode.SOCKS5, this.proxies.Socks, "bob", "hunter2");
            this.Exchange(() => session.StartConnection("HELLO"), "HELLO", session);
        }

        [Fact]
        public void StartConnectingToAnEndpointCarriesMessages()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, 1, string.Empty, string.Empty);
            // StartConnecting takes no start message, so the line the gateway reads is expected to
            // be empty.
            this.Exchange(() => session.StartConnecting(new IPEndPoint(IPAddress.Loopback, this.gateway.Port)), string.Empty, session);
        }

        /// <summary>
        /// The expected strings set the rule: a user written DOMAIN\name or name@domain goes as
        /// NTLM with the domain split off, and a plain name goes as Basic name:password.
        /// </summary>
        [Theory]
        [InlineData("CORP\\carol", "NTLM CORP carol")]
        [InlineData("dave@EXAMPLE", "NTLM EXAMPLE dave")]
        [InlineData("erin", "Basic erin:pw")]
        public async Task ProxyLoginGoesAsNtlmWithADomainElseAsBasic(string user, string expected)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint as
            // the session's proxy port.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Task<string> login = Task.Run(() => ReadLogin(proxy));
            using (ConnectionSession session = this.Session(ProxyMode.HTTP, ((IPEndPoint)proxy.LocalEndpoint).Port, user, "pw"))
            {
                session.StartConnection("HELLO");
                // The wait is bounded, so a session that never reaches the proxy fails the test
                // instead of hanging it.
                Assert.Equal(expected, await login.WaitAsync(TimeSpan.FromSeconds(10)));
            }

            proxy.Stop();
        }

        [Fact]
        public void TrustedGatewayCertificateGivesSecuredSessionAndUntrustedIsRefused()
        {
            using X509Certificate2 trusted = Certificate(), untrusted = Certificate();
            using X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            // Only the public part of the trusted certificate, loaded from RawData, goes into the
            // current user's root store, so chain building for that gateway certificate reports no
            // policy error.
            store.Open(OpenFlags.ReadWrite);
            store.Add(X509CertificateLoader.LoadCertificate(trusted.RawData));
            try
            {
                using (ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret", true))
                {
                    this.Exchange(() => session.StartConnection("HELLO"), "HELLO", session, trusted);
                }

                // This second gateway serves a certificate that no store trusts. Accept either
                // throws IOException or yields no start line, so start ends up null either way,
                // and the interpreter must then get ClientDisconnected.
                using (Gateway refused = new Gateway())
                using (ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret", true, refused.Port))
                {
                    session.StartConnection("HELLO");
                    string start;
                    try
                    {
                        start = refused.Accept(untrusted);
                    }
                    catch (IOException)
                    {
                        start = null;
                    }

                    Assert.Null(start);
                    Assert.True(this.interpreter.WaitFor(ProtocolKeys.ClientDisconnected));
                }
            }
            finally
            {
                // Removed in finally, so a failed assertion never leaves the test root in the
                // user's store.
                store.Remove(trusted);
            }
        }

        [Fact]
        public void GatewayClosingTheLinkIsReportedAndAsksForRetry()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret");
            session.StartConnection("HELLO");
            this.gateway.Accept();
            // Disposing the gateway after it accepts closes the link from the gateway's side. The
            // session must report this as ClientDisconnected and then ask for a retry.
            this.gateway.Dispose();
            Assert.True(this.interpreter.WaitFor(ProtocolKeys.ClientDisconnected));
            Assert.True(SpinWait.SpinUntil(() => this.interpreter.Retries > 0, 10000));
        }

        [Fact]
        public void TlsWithEmptyGatewayHostOpensNoSocketAndAsksForRetry()
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            using ConnectionSession session = this.Session(ProxyMode.HTTP, ((IPEndPoint)proxy.LocalEndpoint).Port, "alice", "secret", true);
            // With TLS on, an empty gateway host leaves no name to check the certificate against.
            // The test expects exactly one retry before StartConnection returns, and no connection
            // reaching the proxy within 500 ms.
            session.Configuration.GatewayConfig.Host = string.Empty;
            session.StartConnection("HELLO");
            Assert.Equal(1, this.interpreter.Retries);
            Assert.False(SpinWait.SpinUntil(proxy.Pending, 500));
            proxy.Stop();
        }

        [Fact]
        public void WrongProxyPasswordGivesNoSessionAndAsksForRetry()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "wrong");
            session.StartConnection("HELLO");
            // With the wrong password, Connected must stay false for two seconds, and a retry must
            // follow within ten.
            Assert.False(SpinWait.SpinUntil(session.Connected, 2000));
            Assert.True(SpinWait.SpinUntil(() => this.interpreter.Retries > 0, 10000));
        }

        [Fact]
        public void CloseConnectionEndsTheSession()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret");
            session.StartConnection("HELLO");
            this.gateway.Accept();
            Assert.True(session.Connected());
            session.CloseConnection();
            Assert.False(session.Connected());
        }

        [Fact]
        public void MultiByteCharactersSplitAcrossReadsArriveWhole()
        {
            using ConnectionSession session = this.Session(ProxyMode.HTTP, this.proxies.Http, "alice", "secret");
            // With reads capped at three bytes, the UTF-8 bytes of é (two) and € (three) can be
            // split between reads. The assertion passes only if the session joins them back into
            // whole characters.
            session.MaxBuffer = 3;
            session.StartConnection("HELLO");
            this.gateway.Accept();
            this.gateway.Writer.WriteLine("ECHO é€");
            Assert.True(this.interpreter.WaitFor("ECHO é€"));
        }

        [Fact]
        public void ValidateServerCertificateAcceptsOnlyCertificatesWithNoPolicyErrors()
        {
            ConnectionSession session = new ConnectionSession();
            // Called directly with a null certificate and chain, so only the policy-error argument
            // decides the answer.
            Assert.True(session.ValidateServerCertificate(this, null, null, SslPolicyErrors.None));
            Assert.False(session.ValidateServerCertificate(this, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        }

        private ConnectionSession Session(ProxyMode mode, int proxyPort, string user, string password, bool ssl = false, int gatewayPort = 0)
        {
            Configuration configuration = new Configuration();
            configuration.SSLConfig.Enable = ssl;
            configuration.GatewayConfig.Host = "127.0.0.1";
            // A gatewayPort of 0 means the per-test gateway; the refused-certificate test passes
            // the port of its own gateway.
            configuration.GatewayConfig.Port = gatewayPort == 0 ? this.gateway.Port : gatewayPort;
            configuration.ProxyConfig.Host = "127.0.0.1";
            configuration.ProxyConfig.Port = proxyPort;
            configuration.ProxyConfig.ProxyMode = mode;
            configuration.ProxyConfig.User = user;
            configuration.ProxyConfig.Password = password;
            return new ConnectionSession { Configuration = configuration, ProtocolInterpreter = this.interpreter, MaxBuffer = 1024 };
        }

        /// <summary>Starts the session: the gateway reads the start line and answers, and a SendMessage line reaches it.</summary>
        private void Exchange(Action start, string startLine, ConnectionSession session, X509Certificate2 certificate = null)
        {
            start();
            Assert.Equal(startLine, this.gateway.Accept(certificate));
            this.gateway.Writer.WriteLine("WELCOME");
            Assert.True(this.interpreter.WaitFor("WELCOME"));
            session.SendMessage("PING");
            Assert.Equal("PING", this.gateway.Reader.ReadLine());
        }

        private static X509Certificate2 Certificate()
        {
            using RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The certificate is valid from a day back to a day ahead, so clock drift cannot fail
            // it. It is round-tripped through PFX so the returned certificate carries its private
            // key for the server side of the handshake.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        /// <summary>A proxy that tells the login it gets: Basic as it is, NTLM as domain and user after a challenge.</summary>
        private static string ReadLogin(TcpListener proxy)
        {
            using TcpClient client = proxy.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream);
            // The loop exists because NTLM takes two requests on one connection. The first carries
            // the negotiate message and gets a 407 challenge; the second carries the authenticate
            // message, which is decoded and returned.
            while (true)
            {
                string line, authorization = null;
                while ((line = reader.ReadLine()) != string.Empty)
                {
                    // Keeps the last Proxy-Authorization header seen; 21 is the length of
                    // "Proxy-Authorization: ".
                    authorization = line.StartsWith("Proxy-Authorization: ") ? line.Substring(21) : authorization;
                }

                string[] parts = authorization.Split(' ');
                byte[] message = Convert.FromBase64String(parts[1]);
                if (parts[0] == "Basic")
                {
                    return "Basic " + Encoding.UTF8.GetString(message);
                }

                // Byte 8 is the NTLM message type. Type 3 is the authenticate message, whose
                // domain and user name descriptors sit at offsets 28 and 36.
                if (message[8] == 3)
                {
                    return $"NTLM {Field(message, 28)} {Field(message, 36)}";
                }

                // The client's negotiate flags, read from offset 12 of its first message, are
                // echoed in the challenge. Content-Length: 0 matters because HttpConnect reads
                // that many body bytes before it sends its answer on the same connection.
                string challenge = Convert.ToBase64String(Challenge(BitConverter.ToUInt32(message, 12)));
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: NTLM {challenge}\r\nContent-Length: 0\r\n\r\n"));
            }
        }

        /// <summary>
        /// An NTLM field descriptor holds a 16-bit byte length at its start and a 32-bit offset
        /// four bytes further on; the text is UTF-16. For example, a length of 8 reads four
        /// characters, such as CORP.
        /// </summary>
        private static string Field(byte[] message, int at) => Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, at + 4), BitConverter.ToUInt16(message, at));

        /// <summary>An NTLM challenge with the flags the client asked for and NetBIOS names in its target info.</summary>
        private static byte[] Challenge(uint flags)
        {
            // Target info is a list of id, length and value entries: 2 names the NetBIOS domain, 1
            // the NetBIOS computer, and four zero bytes end the list.
            byte[] info = [.. Pair(2, "CORP"), .. Pair(1, "PROXY"), 0, 0, 0, 0];
            // The fixed part is 56 bytes, so the target info starts at 56. The header sets type 2
            // (challenge) at offset 8, the flags at 20, and the target info length (written twice)
            // and offset at 40, 42 and 44.
            byte[] message = new byte[56 + info.Length];
            "NTLMSSP\0"u8.CopyTo(message);
            message[8] = 2;
            BitConverter.TryWriteBytes(message.AsSpan(16), 56);
            BitConverter.TryWriteBytes(message.AsSpan(20), flags);
            BitConverter.TryWriteBytes(message.AsSpan(40), (ushort)info.Length);
            BitConverter.TryWriteBytes(message.AsSpan(42), (ushort)info.Length);
            BitConverter.TryWriteBytes(message.AsSpan(44), 56);
            info.CopyTo(message, 56);
            return message;
        }

        private static byte[] Pair(ushort id, string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            // Each entry is a 16-bit id, a 16-bit byte length, then the UTF-16 text; "CORP" gives
            // a length of 8.
            return [.. BitConverter.GetBytes(id), .. BitConverter.GetBytes((ushort)text.Length), .. text];
        }
    }
}
