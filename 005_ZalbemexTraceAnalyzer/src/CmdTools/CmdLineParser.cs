using System;
using System.Data.SqlClient;
using Zalbemex.DbTools.Common;

namespace Zalbemex.TraceAnalyzer.CmdTools
{
    /// <summary>
    /// Incoming cmdline arguments parser, used to quickly obtain some parameter 
    /// value specified through cmdline options (e.g. server name, database name etc) 
    /// and use these values as output of this class's methods and properties.
    /// </summary>
    class CmdLineParser
    {
        /// <summary>
        /// Initializes RecentConnection object based on the incoming cmd line arguments
        /// </summary>
        public static RecentConnection ParamConnection
        {
            get
            {
                // Flags missing from the command line come back as empty strings, never null, so
                // Length checks below are safe.
                string serverName = GetParamValue("S");
                string dbName = GetParamValue("D");

                string ownerName = GetParamValue("O");
                if (string.IsNullOrEmpty(ownerName))
                {
                    // The owner defaults to dbo when -O is absent or has no value.
                    ownerName = "dbo";
                }

                string tableName = GetParamValue("T");
                string userName = GetParamValue("U");
                string password = GetParamValue("P");

                RecentConnection conn = new RecentConnection();
                conn.ServerName = serverName;
                conn.DatabaseName = dbName;
                conn.TableOwnerName = ownerName;
                conn.TableName = tableName;
                conn.AuthenticationMode = AuthenticationMode.Windows;
                // Any non-empty -U switches to SQL authentication; -P may be empty.
                if (userName.Length > 0)
                {
                    conn.AuthenticationMode = AuthenticationMode.Username;
                    conn.UserName = userName;
                    conn.Password = password;
                }

                // Do not return connection object in case of wrong parameters
                if (string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(tableName))
                {
                    // Server is not required here; only database and table make the connection
                    // usable.
                    return null;
                }

                return conn;
            }
        }

        /// <summary>
        /// Contains cmdline arguments
        /// </summary>
        static string[] _params = new string[0];

        /// <summary>
        /// Checks if command line argument is present
        /// </summary>
        /// <param name="paramName">Parameter name (without flag)</param>
        /// <returns>True if flags / or - present</returns>
        public static bool HasParam(string paramName)
        {
            InitParams();
            
            for (int i = 0; i < _params.Length; i++)
            {
                // Only arguments starting with / or - count as flags; values are ignored.
                if (_params[i].StartsWith("/") || _params[i].StartsWith("-"))
                {
                    // Trim removes every leading and trailing / and -, so "--T" and "/T-" both
                    // match "T".
                    string pm = _params[i].Trim(new char[] { '/', '-' });

                    // The comparison ignores case.
                    if (string.Compare(paramName, pm, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Initializes parameters.
        /// </summary>
        private static void InitParams()
        {
            // The arguments are read once and cached. An empty array is read again on each call,
            // though GetCommandLineArgs normally includes the program path.
            if (_params.Length == 0)
            {
                _params = Environment.GetCommandLineArgs();
            }
        }

        /// <summary>
        /// Gets value of the specified command line parameter
        /// </summary>
        /// <param name="paramName">Parameter name (without slash or minus)</param>
        /// <returns>Parameter value, or empty string if paraemter is not found</returns>
        public static string GetParamValue(string paramName)
        {
            InitParams();

            for (int i = 0; i < _params.Length; i++)
            {
                string pm = _params[i];

                // The value is taken from the argument that follows the flag
                if (pm.StartsWith("/") || pm.StartsWith("-"))
                {
                    if (string.Compare(paramName, pm.Trim(new char[] { '/', '-' }), true) == 0)
                    {
                        // A flag in the last position, or followed by another flag, has no
                        // value and yields an empty string.
                        if (i < _params.Length - 1 && !_params[i + 1].StartsWith("/") && !_params[i + 1].StartsWith("-"))
                        {
                            // Surrounding double quotes are removed.
                            return _params[i + 1].Trim(new char[] { '"' });
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks incoming command line parameters that might conflict.
        /// </summary>
        /// <returns>True if command line arguments are to be executed</returns>
        public static bool ValidateCommandLine()
        {
            if (CmdLineParser.HasParam("SAVEASTABLE")
                && CmdLineParser.HasParam("REPORT"))
            {
                Console.WriteLine("Parameters error: -saveastable flag can not be used in conjunction with -report flag.");
                return false;
            }

            if (CmdLineParser.HasParam("REPORT"))
            {
                // Only -D and -T are checked here, though the message also lists -S and -O.
                if (!CmdLineParser.HasParam("D")
                    || !CmdLineParser.HasParam("T"))
                {
                    Console.WriteLine("Parameters error: -report option should be used with conjunction with parameters specifying trace table (-S, -D, -O, -T).");
                    return false;
                }
            }

            return true;
        }
	}
}
