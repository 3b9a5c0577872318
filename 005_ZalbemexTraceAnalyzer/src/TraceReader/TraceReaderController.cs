/*
 * Copies the events of a saved trace file into a database table. SaveTable builds a connection
 * description from its arguments, opens the file through the reflection-based TraceFile wrapper,
 * and hands that open reader to a TraceTableBatchWriter, counting each Write call that returns
 * true until one returns false. The file reader is closed in a finally block whether the copy
 * finishes or throws. The class also declares IDataReader, IDataRecord and IDisposable, but every
 * explicit member of those interfaces throws, so SaveTable is its only working entry point.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Zalbemex.DbTools.Common;
using System.Security.Cryptography;
using Zalbemex.TraceAnalyzer.ClientTools;


namespace Zalbemex.TraceAnalyzer.TraceReader
{
	/// <summary>
	/// Saves trace files into tables; its IDataReader members are not implemented.
	/// </summary>
	public class TraceReaderController : IDataReader
	{
        /// <summary>
        /// Saves the trace file into a target table: the table is created anew and every event of
        /// the file is written to it in batches.
        /// </summary>
        /// <param name="fileName">Trace file to read</param>
        /// <param name="server">Target server name</param>
        /// <param name="dbName">Target database name</param>
        /// <param name="ownerName">Target table owner</param>
        /// <param name="tableName">Target table name</param>
        /// <param name="userName">Target authentication user (empty if windows)</param>
        /// <param name="password">Target authentication password</param>
        /// <returns>Number of rows saved</returns>
        public int SaveTable(
            string fileName, string server, string dbName, string ownerName, string tableName,
            string userName, string password)
        {
            // The RecentConnection carries server, database, owner and table name to the batch
            // writer, which takes it as the description of the destination.
            RecentConnection conn = new RecentConnection();
            conn.ServerName = server;
            conn.DatabaseName = dbName;
            conn.TableOwnerName = ownerName;
            conn.TableName = tableName;
            // A null or empty user name leaves AuthenticationMode at the RecentConnection default;
            // only a non-empty name switches to Username mode and stores the password with it.
            if (!string.IsNullOrEmpty(userName))
            {
                conn.AuthenticationMode = AuthenticationMode.Username;
                conn.UserName = userName;
                conn.Password = password;
            }

            // Creating TraceFile instantiates the management TraceFile type from the assembly
            // picked by TraceReader's static constructor. InitializeAsReader runs before the try,
            // so if opening the file fails, the exception leaves without reaching the Close call.
            Zalbemex.TraceAnalyzer.ClientTools.Trace.TraceFile reader = new Zalbemex.TraceAnalyzer.ClientTools.Trace.TraceFile();
            reader.InitializeAsReader(fileName);
            try
            {
                // The writer is built with the SQL Server trace schema and receives the already
                // opened file reader as its source.
                TraceTableBatchWriter writer = new TraceTableBatchWriter(new Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema.SqlServerTraceSchema());
                writer.InitializeAsWriter(conn, reader);

                // Each true result from Write adds one to the count: three true returns followed
                // by false give 3, and a false on the first call gives 0.
                int rows = 0;
                while (writer.Write())
                {
                    rows++;
                }
                return rows;
            }
            finally
            {
                // Closing here releases the trace file on both the normal return and an exception
                // thrown by the writer; the writer object itself is not closed in this method.
                reader.Close();
            }
        }

// Implementation of the IDataReader class
		#region IDataReader Members

		void IDataReader.Close()
		{
			// Every IDataReader and IDataRecord member below throws.
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Explicit members are reachable only through an IDataReader or IDataRecord reference, not
		/// through a TraceReaderController variable.
		/// </summary>
		int IDataReader.Depth
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		DataTable IDataReader.GetSchemaTable()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		bool IDataReader.IsClosed
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		bool IDataReader.NextResult()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// A caller looping on Read through IDataReader gets an exception on the first call rather
		/// than false, so the loop never runs.
		/// </summary>
		bool IDataReader.Read()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		int IDataReader.RecordsAffected
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose throws too, so placing an instance in a using statement raises an exception when
		/// the block ends.
		/// </summary>
		void IDisposable.Dispose()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region IDataRecord Members

		/// <summary>
		/// No column metadata is available: FieldCount, GetName, GetOrdinal and GetFieldType all
		/// throw.
		/// </summary>
		int IDataRecord.FieldCount
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		bool IDataRecord.GetBoolean(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		byte IDataRecord.GetByte(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		long IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		char IDataRecord.GetChar(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		long IDataRecord.GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		IDataReader IDataRecord.GetData(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		string IDataRecord.GetDataTypeName(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		DateTime IDataRecord.GetDateTime(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		decimal IDataRecord.GetDecimal(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		double IDataRecord.GetDouble(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		Type IDataRecord.GetFieldType(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		float IDataRecord.GetFloat(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		Guid IDataRecord.GetGuid(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		short IDataRecord.GetInt16(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		int IDataRecord.GetInt32(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		long IDataRecord.GetInt64(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		string IDataRecord.GetName(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		int IDataRecord.GetOrdinal(string name)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		string IDataRecord.GetString(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Value access throws for every typed getter and for GetValue and GetValues alike.
		/// </summary>
		object IDataRecord.GetValue(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		int IDataRecord.GetValues(object[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		bool IDataRecord.IsDBNull(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		object IDataRecord.this[string name]
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// The indexers throw as well, so lookup by name or by position offers no other path to the
		/// data.
		/// </summary>
		object IDataRecord.this[int i]
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		#endregion
	}
}
