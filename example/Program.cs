namespace Renlaza.AVS.Example
{
    #region References

    using System;
    using System.Diagnostics;
    using System.Threading;

    using Renlaza.AVS.Common.Interfaces.Business.Console;
    using Renlaza.AVS.Common.Interfaces.Protocol.Console;
    using Renlaza.AVS.Common.Util;
    using Renlaza.AVS.Communication.Console;

    #endregion

    /// <summary>
    /// Does the caller's part: hands a <see cref="ConnectionSession"/> its configuration and protocol
    /// interpreter, starts it, and sends each line of standard input.
    /// </summary>
    public static class Program
    {
        #region Methods

        /// <summary>
        /// Runs the session.
        /// </summary>
        /// <param name="args">The gateway host and port, the proxy host, port, mode, user and password, TLS on or off, and an optional start message.</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            if (args.Length < 8)
            {
                Console.Error.WriteLine("usage: Example <gateway host> <gateway port> <proxy host> <proxy port> <HTTP|SOCKS5> <proxy user> <proxy password> <on|off> [start message]");
                return 2;
            }

            // Logger's entries go to standard error, apart from what the session prints.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            Trace.AutoFlush = true;

            Configuration configuration = new Configuration();
            configuration.GatewayConfig.Host = args[0];
            configuration.GatewayConfig.Port = int.Parse(args[1]);
            configuration.ProxyConfig.Host = args[2];
            configuration.ProxyConfig.Port = int.Parse(args[3]);
            configuration.ProxyConfig.ProxyMode = Enum.Parse<ProxyMode>(args[4], true);
            configuration.ProxyConfig.User = args[5];
            configuration.ProxyConfig.Password = args[6];
            configuration.SSLConfig.Enable = args[7] == "on";

            Interpreter interpreter = new Interpreter();
            ConnectionSession session = new ConnectionSession { Configuration = configuration, ProtocolInterpreter = interpreter, MaxBuffer = 4096 };
            session.StartConnection(args.Length > 8 ? args[8] : "HELLO");

            // Lines go out once the gateway has answered or the link dropped, or after ten seconds.
            interpreter.Answered.Wait(10000);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                session.SendMessage(line);
            }

            session.CloseConnection();
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// The configuration, filled from the arguments.
    /// </summary>
    internal sealed class Configuration : IConfiguration
    {
        #region Properties

        /// <summary>Gets the SSL configuration.</summary>
        public SSLConfig SSLConfig { get; } = new SSLConfig();

        /// <summary>Gets the gateway configuration.</summary>
        public GatewayConfig GatewayConfig { get; } = new GatewayConfig();

        /// <summary>Gets the proxy configuration.</summary>
        public ProxyConfig ProxyConfig { get; } = new ProxyConfig();

        #endregion
    }

    /// <summary>
    /// Prints each message the session hands over.
    /// </summary>
    internal sealed class Interpreter : IProtocolInterpreter
    {
        #region Attributes

        /// <summary>
        /// Set once the first message arrives.
        /// </summary>
        public readonly ManualResetEventSlim Answered = new ManualResetEventSlim();

        #endregion

        #region Properties

        /// <summary>Gets the business controller.</summary>
        public IBusinessController BusinessController { get; } = new Controller();

        #endregion

        #region Methods

        /// <summary>
        /// Prints the message.
        /// </summary>
        /// <param name="message">The message, or <see cref="ProtocolKeys.ClientDisconnected"/>.</param>
        public void ProcessMessage(string message)
        {
            Console.WriteLine("[Interpreter]: " + message);
            this.Answered.Set();
        }

        #endregion
    }

    /// <summary>
    /// Prints that a retry was asked for.
    /// </summary>
    internal sealed class Controller : IBusinessController
    {
        #region Methods

        /// <summary>
        /// Prints that a retry was asked for.
        /// </summary>
        public void RetryConnection()
        {
            Console.WriteLine("[Controller]: a retry was asked for");
        }

        #endregion
    }
}
