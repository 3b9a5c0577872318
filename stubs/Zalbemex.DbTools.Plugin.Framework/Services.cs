// Stand-in for the DbTools host's services (Zalbemex.DbTools.Plugin.Framework): the registry where the
// host puts its services, and its database service over SqlClient.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugin.Framework
{
    public interface IDatabaseServices
    {
        DataTable ExecuteSql(RecentConnection connection, string sql);
    }

    /// <summary>
    /// Services the host registers for its plug-ins, by type.
    /// </summary>
    public static class ApplicationServices
    {
        private static Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void RegisterService(Type type, object service)
        {
            _services[type] = service;
        }

        public static object GetService(Type type)
        {
            object service;
            return _services.TryGetValue(type, out service) ? service : null;
        }
    }

    /// <summary>
    /// The host's database service: runs SQL over SqlClient and returns the first result set.
    /// </summary>
    public class DatabaseServices : IDatabaseServices
    {
        public DataTable ExecuteSql(RecentConnection connection, string sql)
        {
            DataTable table = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, GetConnectionString(connection)))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public static string GetConnectionString(RecentConnection connection)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = connection.ServerName;
            if (!string.IsNullOrEmpty(connection.DatabaseName))
                builder.InitialCatalog = connection.DatabaseName;
            if (connection.AuthenticationMode == AuthenticationMode.Username)
            {
                builder.UserID = connection.UserName;
                builder.Password = connection.Password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Schemas exist from SQL Server 2005 (version 9) on; asked through the registered service.
        /// </summary>
        public static bool HasSchemaSupport(RecentConnection connection)
        {
            IDatabaseServices services = (IDatabaseServices)ApplicationServices.GetService(typeof(IDatabaseServices));
            DataTable table = services.ExecuteSql(connection, "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))");
            return table.Rows.Count > 0 && int.Parse(table.Rows[0][0].ToString().Split('.')[0]) >= 9;
        }
    }
}

namespace Zalbemex.DbTools.Plugin.Framework.Reflection
{
    /// <summary>
    /// The host's reflection helpers; the plug-in names this namespace but calls nothing in it.
    /// </summary>
    internal static class ReflectionNamespace
    {
    }
}
