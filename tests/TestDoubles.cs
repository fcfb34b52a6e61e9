/*
 * Test doubles for the console communication layer. They are a configuration holding default SSL,
 * gateway and proxy settings, and an interpreter that records every message and retry it receives.
 * There is also a loopback gateway that accepts one TCP connection, optionally over TLS, and a
 * pair of proxy processes started on free local ports. Waits poll for up to ten seconds and fail
 * by assertion or a false result rather than blocking. Proxies owns a temporary config file and
 * the processes it starts, and Dispose kills them before deleting the file.
 */
namespace Renlaza.AVS.Communication.Console.Tests
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    using Renlaza.AVS.Common.Interfaces.Business.Console;
    using Renlaza.AVS.Common.Interfaces.Protocol.Console;
    using Renlaza.AVS.Common.Util;

    using Xunit;

    #endregion

    /// <summary>
    /// The caller's configuration.
    /// </summary>
    internal sealed class Configuration : IConfiguration
    {
        public SSLConfig SSLConfig { get; } = new SSLConfig();

        public GatewayConfig GatewayConfig { get; } = new GatewayConfig();

        public ProxyConfig ProxyConfig { get; } = new ProxyConfig();
    }

    /// <summary>
    /// The caller's interpreter and business controller: keeps what it is handed.
    /// </summary>
    internal sealed class Interpreter : IProtocolInterpreter, IBusinessController
    {
        private readonly StringBuilder received = new StringBuilder();

        /// <summary>
        /// Incremented through Interlocked so counts from concurrent calls are not lost.
        /// </summary>
        public int Retries;

        public IBusinessController BusinessController => this;

        public void ProcessMessage(string message)
        {
            // Locked because WaitFor reads the same builder while polling.
            lock (this.received)
            {
                this.received.Append(message);
            }
        }

        public void RetryConnection() => Interlocked.Increment(ref this.Retries);

        /// <summary>
        /// Searches the concatenation of all messages, so the text may span message boundaries;
        /// returns false after ten seconds without a match.
        /// </summary>
        public bool WaitFor(string text) => SpinWait.SpinUntil(() => { lock (this.received) { return this.received.ToString().Contains(text); } }, 10000);
    }

    /// <summary>
    /// A gateway on 127.0.0.1 that takes one connection, plain or over TLS.
    /// </summary>
    internal sealed class Gateway : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which Port reports after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        private TcpClient client;

        public Gateway() => this.listener.Start();

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        public StreamReader Reader { get; private set; }

        public StreamWriter Writer { get; private set; }

        /// <summary>Accepts the connection and returns the start message.</summary>
        public string Accept(X509Certificate2 certificate = null)
        {
            // Fails the test after ten seconds with no pending connection instead of blocking in
            // AcceptTcpClient.
            Assert.True(SpinWait.SpinUntil(this.listener.Pending, 10000));
            this.client = this.listener.AcceptTcpClient();
            // Makes ReadLine throw after ten seconds of silence rather than hang.
            this.client.ReceiveTimeout = 10000;
            Stream stream = this.client.GetStream();
            if (certificate != null)
            {
                SslStream ssl = new SslStream(stream);
                // The TLS handshake completes before any line is read, so the start message is
                // read decrypted.
                ssl.AuthenticateAsServer(certificate);
                stream = ssl;
            }

            this.Reader = new StreamReader(stream);
            // AutoFlush sends each write to the client at once.
            this.Writer = new StreamWriter(stream) { AutoFlush = true };
            return this.Reader.ReadLine();
        }

        public void Dispose()
        {
            // client is still null if Accept never ran.
            this.client?.Close();
            this.listener.Stop();
        }
    }

    /// <summary>
    /// Debian's tinyproxy (Basic login alice/secret) and microsocks (bob/hunter2) on 127.0.0.1.
    /// </summary>
    public sealed class Proxies : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so both ports exist when the config
        /// text is written.
        /// </summary>
        public readonly int Http = FreePort(), Socks = FreePort();

        private readonly string config = Path.GetTempFileName();

        private readonly List<Process> processes = new List<Process>();

        public Proxies()
        {
            // Restricts listening and access to loopback and requires a basic-auth login.
            File.WriteAllText(this.config, $"Port {this.Http}\nListen 127.0.0.1\nAllow 127.0.0.1\nLogLevel Critical\nBasicAuth alice secret\n");
            this.Start("tinyproxy", $"-d -c {this.config}", this.Http);
            this.Start("microsocks", $"-i 127.0.0.1 -p {this.Socks} -u bob -P hunter2", this.Socks);
        }

        public void Dispose()
        {
            // Processes are killed before the config file they read is deleted.
            this.processes.ForEach(process => process.Kill());
            File.Delete(this.config);
        }

        private static int FreePort()
        {
            // Binds port 0, reads the assigned port and releases it so a child process can bind
            // it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Start(string program, string arguments, int port)
        {
            this.processes.Add(Process.Start(program, arguments));
            // A refused connect throws SocketException and counts as not ready, so the test fails
            // if the port accepts nothing within ten seconds.
            Assert.True(SpinWait.SpinUntil(() => { try { new TcpClient("127.0.0.1", port).Dispose(); return true; } catch (SocketException) { return false; } }, 10000));
        }
    }
}
