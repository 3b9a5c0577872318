using System;
using System.IO;
using Zalbemex.DbTools.Common;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port over a new data folder that holds the given
    /// database files, and gives a login to it whose database is traces.
    /// </summary>
    static class SqlServerStandIn
    {
        public static RecentConnection Start(params string[] databaseFiles)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in databaseFiles)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            SqlServer.Server server = new SqlServer.Server(folder);
            server.Start(0);

            RecentConnection conn = new RecentConnection();
            conn.ServerName = "localhost," + server.Port;
            conn.DatabaseName = "traces";
            conn.AuthenticationMode = AuthenticationMode.Username;
            conn.UserName = "sa";
            conn.Password = "";
            return conn;
        }
    }
}
