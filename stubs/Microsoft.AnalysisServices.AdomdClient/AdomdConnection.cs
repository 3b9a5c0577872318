// Stand-in for ADOMD.NET's AdomdConnection (Microsoft.AnalysisServices.AdomdClient), connecting to the
// stand-in Analysis Services server of stubs/Microsoft.AnalysisServices.
namespace Microsoft.AnalysisServices.AdomdClient
{
    public class AdomdConnection
    {
        private string _connectionString = string.Empty;
        private Microsoft.AnalysisServices.Server _server;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Reads the XML file named as Data Source in process, where ADOMD.NET connects to a
        /// running server.
        /// </summary>
        public void Open()
        {
            Microsoft.AnalysisServices.Server server = new Microsoft.AnalysisServices.Server();
            server.Connect(_connectionString);
            _server = server;
        }

        public void Close()
        {
            if (_server != null)
                _server.Disconnect();
            _server = null;
        }

        public string ServerVersion
        {
            get { return _server.Version; }
        }
    }
}
