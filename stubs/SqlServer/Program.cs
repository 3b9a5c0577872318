// Stand-in for SQL Server, which these machines lack and no package serves: a small TDS listener on
// this machine whose content is one DataSet per database, kept as <database>.xml in a data folder.
// Usage: SqlServer.exe [port (1433)] [data folder (current folder)].
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public class Server
    {
        /// <summary>
        /// The version the stand-in gives as its own: its assembly's.
        /// </summary>
        internal static readonly Version Version = typeof(Server).Assembly.GetName().Version;

        private TcpListener _listener;
        private Engine _engine;

        public Server(string dataFolder)
        {
            _engine = new Engine(dataFolder);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Listens on the loopback address; port 0 takes a free one, read back from Port.
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Accept()
        {
            while (true)
            {
                Thread thread = new Thread(new Session(_listener.AcceptTcpClient(), _engine).Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 1 ? args[1] : ".");
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
