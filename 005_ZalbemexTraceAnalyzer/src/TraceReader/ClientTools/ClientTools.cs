using System;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Zalbemex.DbTools.Common;
using System.Security.Cryptography;


namespace Zalbemex.TraceAnalyzer.TraceReader.ClientTools
{
	internal class ClientTools
	{
		/// <summary>
		/// User authentication connection string
		/// </summary>
		private const string _userAuthConnectionString = "Persist Security Info=False;server=%servername%;user id=%username%;password=%userpassword%;Application Name=Zalbemex.TraceAnalyzer";

		/// <summary>
		/// Windows authentication connection string
		/// </summary>
		const string _windowsAuthConnectionString = "Server=%servername%;Integrated Security=SSPI;Application Name=Zalbemex.TraceAnalyzer";


		/// <summary>
		/// Database name
		/// </summary>
		const string _macros_DatabaseName = "%database%";

		/// <summary>
		/// Server name
		/// </summary>
		const string _macros_ServerName = "%servername%";

		/// <summary>
		/// Authentication username
		/// </summary>
		const string _macros_UserName = "%username%";

		/// <summary>
		/// Authentication password
		/// </summary>
		const string _macros_UserPassword = "%userpassword%";

		/// <summary>
		/// Connection tiemout (not used)
		/// </summary>
		const string _macros_TimeOut = "%timeout%";

		/// <summary>
		/// SQL command used to get database list from SQL Server
		/// </summary>
		const string _sqlGetDatabases = "USE master " +
			"SELECT name FROM sysdatabases WHERE name NOT IN ('master', 'msdb', 'model', 'pubs', 'tempdb')";

		/// <summary>
		/// SQL used to get SQL Server version
		/// </summary>
		const string _sqlGetVersion = "SELECT @@VERSION";

		/// <summary>
		/// Query timeout
		/// </summary>
		const int _defaultTimeout = 1000000;

		public void ExecuteNonQuery(RecentConnection conn, string sql)
		{
			// GetConnectionString picks the format from the server type.
			using (SqlConnection sqlConn = new SqlConnection(GetConnectionString(conn)))
			{
				try
				{
					sqlConn.Open();
					using (SqlCommand sqlCmd = sqlConn.CreateCommand())
					{
						sqlCmd.CommandText = sql;
						// CommandTimeout is in seconds, so 1000000 is about 11.5 days.
						sqlCmd.CommandTimeout = _defaultTimeout;
						sqlCmd.ExecuteNonQuery();
					}
				}
				catch (SqlException error)
				{
					throw error;
				}
				finally
				{
					// The connection is closed in finally and disposed by the using block; both
					// are harmless when repeated.
					sqlConn.Close();
				}
			}
		}

		public string GetConnectionString(RecentConnection conn)
		{
			if (conn.ServerType == ServerType.SqlServerDataSrc)
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
				// SqlConnectionStringBuilder escapes the values itself, so no QuoteValue is needed
				// on this path.
				builder.DataSource = conn.ServerName ?? string.Empty;
				// InitialCatalog is set only for a non-empty name, so the server default database
				// applies otherwise.
				if (!String.IsNullOrEmpty(conn.DatabaseName))
				{
					builder.InitialCatalog = conn.DatabaseName;
				}
				if (conn.AuthenticationMode == AuthenticationMode.Username)
				{
					builder.UserID = conn.UserName ?? string.Empty;
					builder.Password = conn.Password ?? string.Empty;
				}
				return builder.ConnectionString;
			}
			else
			{
				return GetConnectionString(conn.ServerName, conn.DatabaseName, conn.AuthenticationMode, conn.UserName, conn.Password);
			}
		}

		/// <summary>
		/// Returns full SQL server connection string for using connection.
		/// </summary>
		public string GetConnectionString(string serverName, string dbName, AuthenticationMode mode, string userName, string password)
		{
			string connectionString = _windowsAuthConnectionString;

			if (mode == AuthenticationMode.Username)
			{
				connectionString = _userAuthConnectionString;
			}

			if (dbName != null && dbName.Length > 0)
			{
				// The database macro is added only when a name exists, so no empty Database= key
				// is produced.
				connectionString += ";Database=%database%";
			}

			// Each value is quoted before substitution; a null value removes the macro text.
			connectionString = connectionString.Replace(_macros_DatabaseName, QuoteValue(dbName));
			connectionString = connectionString.Replace(_macros_ServerName, QuoteValue(serverName));
			connectionString = connectionString.Replace(_macros_UserName, QuoteValue(userName));
			connectionString = connectionString.Replace(_macros_UserPassword, QuoteValue(password));

			return connectionString;
		}

		/// <summary>
		/// Quotes a connection string value that contains separators, quotes or outer spaces
		/// </summary>
		private static string QuoteValue(string value)
		{
			// Values without ; or quotes and without outer spaces are kept as they are. For
			// example, ab;c becomes "ab;c", and a"b becomes "a""b".
			if (string.IsNullOrEmpty(value) || (value.IndexOfAny(new char[] { ';', '"', '\'' }) < 0 && value.Trim() == value))
			{
				return value;
			}
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
