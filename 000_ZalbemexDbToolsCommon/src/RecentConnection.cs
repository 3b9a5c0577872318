using System;
using System.Collections;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// How a connection authenticates against its server.
    /// </summary>
    public enum AuthenticationMode
    {
        Windows,
        Username,
        ActiveDirectory,
        NTAuthentication
    }

    /// <summary>
    /// Kind of server a connection points at.
    /// </summary>
    public enum ServerType
    {
        SqlServerDataSrc,
        AnalysisServices
    }

    /// <summary>
    /// A server connection as the tools remember it: server, database, credentials and the
    /// trace table it targets, plus extra named values kept by the string indexer.
    /// </summary>
    [Serializable]
    public class RecentConnection
    {
        private string _serverName = string.Empty;
        private string _databaseName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private AuthenticationMode _authenticationMode = AuthenticationMode.Windows;
        private ServerType _serverType = ServerType.SqlServerDataSrc;
        private string _tableName = string.Empty;
        private string _tableOwnerName = string.Empty;
        private Hashtable _values = new Hashtable();

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public AuthenticationMode AuthenticationMode
        {
            get { return _authenticationMode; }
            set { _authenticationMode = value; }
        }

        public ServerType ServerType
        {
            get { return _serverType; }
            set { _serverType = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string TableOwnerName
        {
            get { return _tableOwnerName; }
            set { _tableOwnerName = value; }
        }

        /// <summary>
        /// Extra named values; a name never set reads as null.
        /// </summary>
        public object this[string name]
        {
            get { return _values[name]; }
            set { _values[name] = value; }
        }

        public RecentConnection Clone()
        {
            RecentConnection copy = (RecentConnection)MemberwiseClone();
            copy._values = (Hashtable)_values.Clone();
            return copy;
        }
    }
}
