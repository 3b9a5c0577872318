/*
 * Copies the records of a trace reader into a SQL Server table, buffering rows in memory and
 * inserting them in batches. InitializeAsWriter must run first: it drops and recreates the target
 * table from the reader's schema table and the ITraceSchema column definitions, fills the shared
 * column list, ordinal map and definition map, and builds the adapter's INSERT command. Each Write
 * call then reads one record, converts it into a row of the in-memory DataTable, and flushes that
 * table through the adapter when it holds more than 500 rows or when the reader runs out. Callers
 * loop on Write until it returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalbemex.DbTools.Common;
using System.Data;
using System.Data.SqlClient;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.Logging;

namespace Zalbemex.TraceAnalyzer.TraceReader
{
    class TraceTableBatchWriter
    {
        ITraceSchema _schema = null;

        SqlDataAdapter _adapter = new SqlDataAdapter();
        DataTable _data = new DataTable();
        List<string> _columns = new List<string>();
        /// <summary>
        /// Maps a column name to its ordinal in the reader; a BinaryData column added by the writer
        /// gets no entry, so Write leaves its value null.
        /// </summary>
        Dictionary<string, int> _indices = new Dictionary<string, int>();
        Dictionary<string, ITraceColumnDef> _columnDefs = new Dictionary<string, ITraceColumnDef>();
        Zalbemex.TraceAnalyzer.ClientTools.Trace.TraceReader _reader = null;
        /// <summary>
        /// An estimate rather than a true byte count: two bytes per character of each value's
        /// string form.
        /// </summary>
        long _bytesSaved = 0;
        int _totalRecordsSaved = 0;

        public TraceTableBatchWriter(ITraceSchema schema)
        {
            _schema = schema;
        }

        /// <summary>
        /// Doubles closing brackets so a name stays inside its [ ] delimiters, e.g. "a]b" becomes
        /// "a]]b"; null is returned as null.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        public void InitializeAsWriter(RecentConnection conn, Zalbemex.TraceAnalyzer.ClientTools.Trace.TraceReader reader)
        {
            LogManager.Instance.WriteInformation("Saving trace into a trace table", "Preparing SQL statement for creating table in database");
            string sSql = "DROP TABLE [" + QuoteName(conn.TableOwnerName) + "].[" + QuoteName(conn.TableName) + "]";

            ClientTools.ClientTools tools = new ClientTools.ClientTools();

            // A failing DROP is ignored, so a table that does not exist yet does not stop the
            // CREATE below.
            try
            {
                tools.ExecuteNonQuery(conn, sSql);
            }
            catch
            {
            }

            sSql = "CREATE TABLE [" + QuoteName(conn.TableOwnerName) + "].[" + QuoteName(conn.TableName) + "]( ";

            bool hasRowNumber = false;
            bool hasBinary = false;

            DataTable dtSchema = reader.GetSchemaTable();

            // This first pass only detects RowNumber and BinaryData, so the later passes know
            // whether to add them.
            for (int i = 0; i < dtSchema.Rows.Count; i++)
            {
                string name = dtSchema.Rows[i][0].ToString();
                if (String.Compare(name, "RowNumber",true) == 0)
                {
                    hasRowNumber = true;
                }

                if (String.Compare(name, "BinaryData", true) == 0)
                {
                    hasBinary = true;
                }
            }

            // RowNumber is placed first when the reader lacks it, because the clustered primary
            // key declared at the end of the statement needs it.
            if (!hasRowNumber)
            {
                ITraceColumnDef def = _schema.Columns["RowNumber"];
                sSql += @" [" + def.Name + @"] " + def.SqlTypeName;
                sSql += def.IsIdentity ? @" NOT NULL, " : @" NULL, ";
            }

            for (int i = 0; i < dtSchema.Rows.Count; i++)
            {
                string name = dtSchema.Rows[i][0].ToString();

                // Any lookup or add failure is logged and rethrown as IndexOutOfRangeException; by
                // this point the old table has already been dropped.
                try
                {
                    ITraceColumnDef def = _schema.Columns[name];
                
                    sSql += @" [" + def.Name + @"] " + def.SqlTypeName ;
                    sSql += def.IsIdentity ? @" NOT NULL, " : @" NULL, ";

                    _columns.Add(name);

                    _data.Columns.Add(name, def.DataType);
                    
                    _columnDefs.Add(name, def);
                    // Stores the reader ordinal i, which Write passes to GetValue.
                    _indices.Add(name, i);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.WriteFatal(ex);
                    
                    throw 
                        new IndexOutOfRangeException("Schema column [" + name + "] not found");
                }
            }
            
            if (!hasBinary)
            {
                sSql += " [BinaryData] [image] NULL, ";
                _data.Columns.Add("BinaryData", typeof(Byte[]));
                _columns.Add("BinaryData");
                _columnDefs.Add("BinaryData", _schema.Columns["BinaryData"]);
            }

            sSql += " PRIMARY KEY CLUSTERED ([RowNumber] ASC) )";

            tools.ExecuteNonQuery(conn, sSql);

            SqlDataAdapter adapter = new SqlDataAdapter();

            adapter.InsertCommand = new SqlCommand();
            adapter.InsertCommand.Connection = new SqlConnection(tools.GetConnectionString(conn));

            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbParameters = new StringBuilder();
            sbColumns.Append("INSERT ");
            sbColumns.Append("[" + QuoteName(conn.TableOwnerName) + " ].");
            sbColumns.Append("[" + QuoteName(conn.TableName) + "] (");

            bool needComma = false;
            for (int i = 0; i < _columns.Count; i++)
            {
                string columnName = _columns[i];
                ITraceColumnDef columnDef = _columnDefs[columnName];

                // RowNumber is left out of both the column list and the parameters, so no
                // RowNumber value is ever sent with the INSERT.
                if (columnName != "RowNumber")
                {
                    if (needComma)
                    {
                        sbColumns.Append(", ");
                        sbParameters.Append(", ");
                    }

                    sbColumns.Append("[" + columnName + "]");
                    sbParameters.Append("@" + columnName);
                    // Each parameter is bound to the DataTable column of the same name through
                    // SourceColumn, so adapter.Update fills it from every Added row.
                    SqlParameter param = new SqlParameter("@"+columnName, columnDef.SqlType);
                    param.SourceVersion = DataRowVersion.Current;
                    param.SourceColumn = columnName;
                    adapter.InsertCommand.Parameters.Add(param);
                    needComma = true;
                }
            }
            sbColumns.Append(") VALUES (");
            sbColumns.Append(sbParameters.ToString());
            sbColumns.Append(")");
            adapter.InsertCommand.CommandText = sbColumns.ToString();

            _adapter = adapter;
            _reader = reader;
        }

        public bool Write()
        {
            // The flush runs before the next read, so a batch grows to 501 rows: the Write after
            // the 501st row sends all of them and clears the table.
            if (_data.Rows.Count > 500)
            {
                _adapter.Update(_data);
                _data.Rows.Clear();
            }
            
            // When the reader is exhausted, any buffered rows are sent before false is returned.
            if (!_reader.Read())
            {
                if (_data.Rows.Count > 0)
                {
                    _adapter.Update(_data);
                    _data.Rows.Clear();
                }

                return false;
            }

            Object[] rowData = new Object[_columns.Count];
            for (int i = 0; i < _columns.Count; i++)
            {
                int index = -1;

                if (_indices.TryGetValue(_columns[i], out index))
                {
                    Object value = _reader.GetValue(index);
                    // For this provider, DateTime ticks are treated as UTC and converted to local
                    // time, e.g. 10:00 becomes 11:00 on a UTC+1 machine.
                    if(_schema.ProviderName == "Microsoft Analysis Services" && value is DateTime){
                        DateTime dtValue = (DateTime)value;
                        DateTime utcDate = new DateTime(dtValue.Ticks, DateTimeKind.Utc);
                        value = utcDate.ToLocalTime();
                    }
                    rowData[i] = DeserializeTraceValue(value, _columnDefs[_columns[i]]);
                    if (value != null)
                    {
                        _bytesSaved += 2 * value.ToString().Length;
                    }
                }
            }

            // Slots for columns with no reader ordinal stay null.
            _data.Rows.Add(rowData);
            _totalRecordsSaved++;

            return true;
        }

        private Object DeserializeTraceValue(Object value, ITraceColumnDef columnDef)
        {
            // An EventClass that is not an int is resolved first by the schema's name table and
            // then by the column lookup; anything unresolved, including a non-string value,
            // becomes 9999.
            if (columnDef.Name.Equals("EventClass") && !(value is int))
            {
                if(value is string)
                {
                    String strValue = (String)value;
                    Object orgValue = 0;
                    if (_schema.EventClassNames.TryGetValue(strValue, out orgValue))
                    {
                        return orgValue;
                    }

                    orgValue = columnDef.GetValueByLookup(value);
                    if (orgValue != null) return orgValue;
                }

                return 9999;
            }

            else if (value != null && value != DBNull.Value)
            {
                // Other values are converted to the column's DataType, and a failed conversion
                // throws out of Write; null and DBNull pass through unchanged.
                return Convert.ChangeType(value, columnDef.DataType);
            }
            
            return value;
        }

        /// <summary>
        /// This counts records when they are read, including rows that are still buffered and not
        /// yet inserted.
        /// </summary>
        public long BytesWritten{ get { return _bytesSaved; } }
    }
}
