/*
 * Hosts a database tracing tool inside the DbTools plugin framework. It keeps its persistent
 * values in the base Parameters dictionary: state, instance GUID, trace id and file name. On
 * connection it derives a second connection aimed at msdb, and every SQL helper here opens its
 * connections from that one. Scripts first have their placeholders replaced, then are split into
 * batches at GO lines. The batches run either in one transaction or one by one, and errors are
 * collected in Exceptions rather than thrown. For a trace that is not new, ShowModal has the
 * factory fill in its details before the start dialog opens.
 */
namespace Zalbemex.DbTools.Plugins.Tracer
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Data; 
	using System.Data.SqlClient;
	using System.Data.OleDb; 
	using System.Text.RegularExpressions;
	using System.Threading; 
	using System.Xml.Serialization;
	
	using Microsoft.Win32;

	using Zalbemex.DbTools.Plugins.Tracer.Forms;
	using Zalbemex.DbTools.Plugin.Framework;
	using Zalbemex.DbTools.Plugin.Framework.Reflection;
	using Zalbemex.DbTools.Common;

	/// <summary>
	/// Implementierung eines DbTools Plugins  
	/// </summary>
	public class Plugin : PluginBase 
	{
		#region constructor and finalizer
		public Plugin()
		{
			// Goes through the State setter, so even a fresh plugin has a PLUGIN_STATE entry
			// holding New.
			State = PluginState.New;
		}
		#endregion

		#region attributes and properties
		private PluginControl				_instance; 
		private bool						_schemaSupport;
		private RecentConnection			_databaseConnection; 
		private Thread						_threadInstallation;
		private Thread						_threadDeinstallation = null;
		private AutoResetEvent				_cancelAutoEvent;
		private Dictionary<string, double>	_aggregations = new Dictionary<string, double>();
		private static List<string>			_measurementColumns = new List<string>();

		public struct EventInfo
		{
			public int EventId; 
			public int ColumnId; 

			public EventInfo(int eventId, int columnId)
			{
				EventId = eventId;
				ColumnId = columnId;
			}
		}

		public struct FilterInfo
		{
			public int ColumnId; 
			public string Value1; 
			public string Value2;

			public FilterInfo(int columnId, string value1, string value2)
			{
				ColumnId = columnId; 
				Value1 = value1; 
				Value2 = value2;
			}
		}

		public enum PluginState
		{
			New = 0,
			Sheduled = 1,
			Running = 2,
			Paused = 3,
			Finished = 4
		}
		#endregion

		#region implementation Plugin
		protected override void OnConnected()
		{
			base.OnConnected();

			// Stored for HasSchemaSupport and PrepareScript, both of which read this flag.
			_schemaSupport = DatabaseServices.HasSchemaSupport(Connection);
			// All scripts and scalar queries run against this msdb-targeted connection, not the
			// user's chosen database.
			_databaseConnection = Connection.Clone();
			_databaseConnection.DatabaseName = "msdb";

			// Aufruf von init muss von Anwendung sichergestellt werden
			// CheckLicense muss nur aufgerufen werden, wenn Init bereits ausgeführt wurde
			if (PluginControlInstance != null)
				CheckLicense();
		}

		/// <summary>
		/// Gets a value indicating wheter close can be done or not.
		/// The default is no.
		/// </summary>
		/// <returns></returns>
		public override bool CanClose(bool confirm)
		{
			// With confirm false the plugin closes at once; with true it closes only if the user
			// answers Yes.
			if (confirm)
			{
				DialogResult result = MessageBox.Show("Do you want to close the plugin?", Strings.PLUGIN_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				return (result == DialogResult.Yes);
			}
			else
				return true; 
		}

		public override void Close()
		{
			base.Close();
		}


		public override bool Activated()
		{
			CheckLicense();

			return true;
		}

		public override Control GetServerInformationalPanel()
		{
			return null;
		}

		public PluginState State
		{
			get 
			{
				// A missing key reads as New; a stored value must be a boxed PluginState, or the
				// unboxing cast throws InvalidCastException.
				if (Parameters.ContainsKey("PLUGIN_STATE"))
					return (PluginState)Parameters["PLUGIN_STATE"];
				else
					return PluginState.New;
			}
			set 
			{
				Parameters["PLUGIN_STATE"] = value;
			}
		}

		public override string DisplayName
		{
			get
			{
				// Falls back to the plugin name when no file name is stored; a non-string value
				// under FILE_NAME yields null through the as cast.
				if (Parameters.ContainsKey("FILE_NAME"))
					return Parameters["FILE_NAME"] as string;
				else
					return Strings.PLUGIN_NAME;
			}
		}

		public string InstanceGuid
		{
			get 
			{
				if (Parameters.ContainsKey("GUID"))
					return (string)Parameters["GUID"];
				else
					return String.Empty;
			}
			set 
			{
				Parameters["GUID"] = value;
			}
		}

		public int TraceId
		{
			get 
			{
				// -1 means no trace id has been stored yet.
				if (Parameters.ContainsKey("TRACE_ID"))
					return (int)Parameters["TRACE_ID"];
				else
					return -1;
			}
			set 
			{
				Parameters["TRACE_ID"] = value;
			}
		}
		#endregion

		#region implementation Plugin
		/// <summary>
		/// Gets a value indicating wheter the target database supports schema or not. 
		/// </summary>
		public bool HasSchemaSupport
		{
			get { return _schemaSupport; }
		}

		/// <summary>
		/// Initializes the GUI and the internal instance of the plugin 
		/// </summary>
		public override void Init()
		{
			CheckLicense();

			PluginControlInstance = new PluginControl(this);
		}

		/// <summary>
		/// Initializes the application specific part, database connection and then initializes the GUI.
		/// </summary>
		/// <remarks>
		/// This is required to enable ALM plugins to provide an own GUI but rely on application
		/// instantiation and database connection 
		/// </remarks>
		public override void Init(RecentConnection connection)
		{
			CheckLicense();

			base.Init(connection);
		}
		
		public override Control GetWindow()
		{
			CheckLicense();
			return PluginControlInstance;
		}

		public override PluginTypes PluginType
		{
			get { return PluginTypes.UtilityPlugin; }
		}
		#endregion

		#region comit, rollback, pure sql execution
		internal void ExecuteSqlStatements(string originalSqlText, string transactionName)
		{
			// Multiline makes ^ match at each line start, so a line that is exactly GO followed by
			// CRLF ends a batch, in any letter case. For example, "A\r\nGO\r\nB" splits into
			// "A\r\n" and "B". A GO line ending in a bare LF is not matched.
			Regex regEx = new Regex(@"^GO\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline);

			// append use database
			string sqlText = PrepareScript(originalSqlText);
			string[] statements = regEx.Split(sqlText); 

			SqlConnection connection = CreateNativeConnection();

			// A non-empty transaction name makes the script all-or-nothing: the first failing
			// batch stops the loop, and everything before it is rolled back.
			if (transactionName.Length > 0)
			{
				SqlTransaction transaction = connection.BeginTransaction(transactionName);

				try
				{
					using (IDbCommand command = new SqlCommand())
					{
						command.Connection = connection;
						command.Transaction = transaction;

						foreach (string statement in statements)
						{
							// Splitting can produce empty strings, for example when the script
							// starts with a GO line, and those are skipped.
							if (statement.Length > 0)
							{
								command.CommandType = CommandType.Text;
								command.CommandText = statement;
								command.ExecuteNonQuery();
							}
						}
					}

					transaction.Commit();
				}
				catch (Exception exc)
				{
					// The failure is recorded instead of rethrown, so callers must inspect
					// Exceptions to learn whether the script ran.
					Exceptions.Add(exc);

					try
					{
						// A failed rollback is also recorded rather than thrown, so the finally
						// block still closes the connection.
						transaction.Rollback();
					}
					catch (Exception excRollback)
					{
						Exceptions.Add(excRollback);
					}
				}
				finally
				{
					connection.Close();
				}
			}
			else
			{
				// Without a transaction each batch is independent: a failing batch is recorded and
				// the following batches still run.
				using (IDbCommand command = new SqlCommand())
				{
					command.Connection = connection;

					foreach (string statement in statements)
					{
						if (statement.Length > 0)
						{
							try
							{
								command.CommandType = CommandType.Text;
								command.CommandText = statement;
								command.ExecuteNonQuery();
							}
							catch (Exception exc)
							{
								// ignore errors e.g. creating gps for event classes etc. 
								Exceptions.Add(exc);
							}
						}
					}
				}
				connection.Close();
			}
		}

		/// <summary>
		/// Returns the first column of the first row, or null when the query fails (the error is
		/// added to Exceptions) or returns no rows.
		/// </summary>
		internal object ExecuteSqlScalar(string sqlText, params SqlParameter[] parameters)
		{
			object result = null; 

			// append use database
			string scriptText = PrepareScript(sqlText);
	
			using (SqlConnection connection = CreateNativeConnection())
			{
				using (IDbCommand command = new SqlCommand())
				{
					command.Connection = connection;

					try
					{
						command.CommandType = CommandType.Text;
						command.CommandText = scriptText;

						// Each caller-supplied parameter is attached to this command.
						foreach (SqlParameter parameter in parameters)
							command.Parameters.Add(parameter);
	
						result = command.ExecuteScalar();
					}
					catch (Exception exc)
					{
						Exceptions.Add(exc);
					}
				}

				connection.Close();
			}

			return result;
		}

		private string PrepareScript(string text)
		{
			// Replaces the placeholders as plain text. For example, "CREATE PROCEDURE %ZalbeMex%X
			// %WITHENCRYPTION%" becomes "CREATE PROCEDURE dbo.X WITH ENCRYPTION".
			text = text.Replace("%WITHENCRYPTION%", "WITH ENCRYPTION");

			if (_schemaSupport)
			{
				// dbo - even with schema support!
				return text.Replace("%ZalbeMex%", "dbo.");
			}
			else
			{
				return text.Replace("%ZalbeMex%", "dbo.");
			}
		}

		internal SqlConnection CreateNativeConnection()
		{
			// Returns an already opened connection, so the caller owns it and must close or
			// dispose it.
			SqlConnection connection = new SqlConnection(DatabaseServices.GetConnectionString(_databaseConnection));
			connection.Open();

			return connection; 
		}
		#endregion

		#region helper properties/methods
		internal PluginControl PluginControlInstance
		{
			get { return _instance; }
			set { _instance = value; }
		}

		internal void CheckLicense()
		{
		}
		#endregion

		#region ShowModal
		public override void ShowModal()
		{
			// A New plugin skips the factory lookup and goes straight to the dialog; other states
			// depend on InstanceGuid to locate the stored trace.
			if (State != PluginState.New)
			{
				// we want to reopen an existing trace. we need to distribute some additional information to the factory, so
				// that it can init the rowset...
				IDatabaseServices dbServices = (IDatabaseServices) ApplicationServices.GetService(typeof(IDatabaseServices));
				if (dbServices == null)
				{
					throw new ApplicationException("IDatabaseServices interface not imlpemented by host environment.");
				}
				
				(PluginFactory as PluginFactory).FillPluginInfo(dbServices, _databaseConnection, InstanceGuid, this);
			}

			// The dialog receives this plugin and runs modally; the using block disposes it once
			// it closes.
			using (StartTraceForm dlg = new StartTraceForm(this))
			{
				dlg.ShowDialog();
			}
		}
		#endregion

		#region DeinstallUI
		public override void DeinstallUI(bool showWarning, bool showErrors)
		{
		}
		#endregion
	}
}
