/*
 * Represents one server trace as an ITrace and turns each incoming event into a dictionary of
 * property names and values. OnTraceEvent reads the event object's non-indexed public properties
 * by reflection, turns enums and reference values into text, maps event class and subclass names
 * back to IDs through the schema's lookup lists, raises TraceEvent, and, when a DataTable is
 * attached, buffers the row and writes batches through the SqlDataAdapter. OnStop writes out rows
 * still buffered. Start and end times begin at TAUtils.MinTime, which Duration treats as unset.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public class Trace : NamedObject, Zalbemex.TraceAnalyzer.Common.TraceManagement.ITrace
    {
        private String _logFileName = String.Empty;
        private DateTime _startTime = TAUtils.MinTime;
        private DateTime _endTime = TAUtils.MinTime;
        private bool _started = false;
        private DateTime _stopTime;
        private bool _autoRestart = false;

        private RecentConnection _conn;
        private RecentConnection _tableConn;

        private SqlDataAdapter _adapter;
        private DataTable _table;

        public event TraceEventHandler TraceEvent;
        public event TraceEventHandler FormatEvent;

        /// <summary>
        /// Called by the bridge type emitted in AssemblyEmitHelper, which looks this method up by
        /// name.
        /// </summary>
        public void OnTraceEvent(Object sender, Object e)
        {
            // Counted for every event, including those later skipped by the application-name
            // check.
            _rowCount++;

            TraceEventArgs args = new TraceEventArgs();

            Type eType = e.GetType();
            PropertyInfo[] pis = eType.GetProperties();
            
            foreach (PropertyInfo pi in pis)
            {
                // Indexed properties are skipped because GetValue is called without index
                // arguments.
                if (pi.GetIndexParameters().Length <= 0)
                {
                    try
                    {
                        // A property whose getter throws is left out of Data without failing the
                        // event.
                        object val = pi.GetValue(e, null);

                        string colName = pi.Name;
                        
                        if (val != null)
                        {
                            // Enums become their names and reference values their ToString text;
                            // ints, DateTime and other value types stay as they are, and null
                            // stays null.
                            if (val.GetType().IsEnum || !val.GetType().IsValueType)
                            {
                                val = val.ToString();
                            }
                        }
                        args.Data.Add(colName, val);
                    }
                    catch
                    {
                    }
                }
            }

            //Try to get names from enum values and ID's from names.
            if (args.Data.ContainsKey("EventClass") && this._schema != null)
            {
                // EventClassName keeps the text form, while EventClass is swapped below for the
                // lookup key whose value matches it case-insensitively.
                args.Data.Add("EventClassName", args.Data["EventClass"].ToString());
                // The first matching entry wins through the break below; if none matches,
                // EventClass stays as text and the subclass is left alone.
                foreach (KeyValuePair<Object, Object> ect in this._schema.Columns["EventClass"].LookupList)
                {
                    if (String.Compare(ect.Value.ToString(), args.Data["EventClass"].ToString(), true) == 0)
                    {
                        object ecid = ect.Key;
                        args.Data["EventClass"] = ecid;

                        if (args.Data.ContainsKey("EventSubclass"))
                        {
                            ITraceColumnDef esCol = this._schema.Columns["EventSubclass"];
                            object subClass = args.Data["EventSubclass"];

                            // Subclass names are turned into their ids through the event class's
                            // own list when the dictionary has that class, else the flat list.
                            if (esCol.LookupDictionary.ContainsKey(ecid))
                            {
                                // After a match subClass holds the key, so later entries are
                                // compared with the key's text rather than the original name.
                                foreach (KeyValuePair<Object, Object> subCt in esCol.LookupDictionary[ecid])
                                {
                                    if (String.Compare(subCt.Value.ToString(), subClass.ToString(), true) == 0)
                                    {
                                        subClass = subCt.Key;
                                        args.Data["EventSubclass"] = subClass;
                                    }
                                }
                            }
                            else
                            {
                                // subClass is not reassigned here, so when several entries match,
                                // the last one decides the stored ID.
                                foreach (KeyValuePair<Object, Object> subCt in esCol.LookupList)
                                {
                                    if (String.Compare(subCt.Value.ToString(), subClass.ToString(), true) == 0)
                                    {
                                        args.Data["EventSubclass"] = subCt.Key;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }

            Object applicationName = String.Empty;
            // Events whose ApplicationName begins with "Zalbemex" reach neither TraceEvent nor the
            // table.
            if (args.Data.TryGetValue("ApplicationName", out applicationName))
            {
                if (applicationName != null)
                {
                    if (applicationName.ToString().StartsWith("Zalbemex"))
                        return;
                }
            }

            // Subscribers get the dictionary with IDs already substituted, before any row is
            // stored.
            if (TraceEvent != null)
            {
                TraceEvent(this, args);
            }

            if (_table != null)
            {
                DataRow dr = _table.NewRow();

                foreach (KeyValuePair<string, Object> kp in args.Data)
                {
                    try
                    {
                        // Only keys naming a table column are copied; null becomes DBNull, and a
                        // value the column rejects is dropped without losing the row.
                        if (_table.Columns.Contains(kp.Key))
                        {
                            dr[kp.Key] = kp.Value == null ? DBNull.Value : kp.Value;
                        }
                    }
                    catch
                    {
                    }
                }

                _table.Rows.Add(dr);

                _cachedRowCount++;
                // The fifth cached row triggers Update and clears the table, so _cachedRowCount
                // stays between 0 and 4; _adapter must be set whenever _table is.
                if (_cachedRowCount > 4)
                {
                    // Update writes the buffered rows through the adapter's commands; clearing
                    // afterwards keeps at most one batch in memory.
                    _adapter.Update(_table);
                    _cachedRowCount = 0;
                    _table.Rows.Clear();
                }
            }
        }

        public Trace(String name, String id)
            : base(name, id)
        {
        }

        public String LogFileName
        {
            get { return _logFileName; }
            set { _logFileName = value; }
        }

        public DateTime StopTime
        {
            get
            {
                return _stopTime;
            }

            set
            {
                _stopTime = value;
            }
        }

        public bool AutoRestart
        {
            get
            {
                return _autoRestart;
            }

            set
            {
                _autoRestart = value;
            }
        }

        public RecentConnection ServerConnection
        {
            get { return _conn; }
            set { _conn = value; }
        }

        public RecentConnection TraceTableConnection
        {
            get { return _tableConn; }
            set { _tableConn = value; }
        }

        public IDataAdapter DataAdapter
        {
            get
            {
                return _adapter;
            }
            set
            {
                // Any adapter that is not a SqlDataAdapter is stored as null, so the getter then
                // returns null.
                _adapter = value as SqlDataAdapter;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return _table;
            }
            set
            {
                _table = value;
            }
        }

        public TraceState TraceState
        {
            get
            {
                return _traceState;
            }
            set
            {
                _traceState = value;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Start 10:00 with no end and the clock at 10:15 gives 15 minutes; an end of 10:05
                // gives 5; an unset start gives zero even when an end is set.
                if (_startTime > TAUtils.MinTime)
                {
                    if (_endTime > TAUtils.MinTime)
                    {
                        return _endTime.Subtract(_startTime);
                    }
                    else
                    {
                        return DateTime.Now.Subtract(_startTime);
                    }
                }
                return TimeSpan.Zero;
            }
        }

        public ITraceSchema Schema
        {
            get
            {
                return _schema;
            }
            set
            {
                _schema = value;
            }
        }

        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                _rowCount = value;
            }
        }

        public int CachedRowCount
        {
            get
            {
                return _cachedRowCount;
            }
        }

        //This is how the trace tells the manager that it has finished its capture stuff.
        public void OnStop()
        {
            // Writes a last partial batch of fewer than five rows; the counter is reset even when
            // no table is attached.
            if (this._table != null && _table.Rows.Count > 0)
            {
                _adapter.Update(_table);
                _table.Rows.Clear();
            }

            _cachedRowCount = 0;
        }

        int _cachedRowCount;

        TraceState _traceState;
        ITraceSchema _schema;

        int _rowCount;

        /// <summary>
        /// Free slot for callers; nothing in this class reads it.
        /// </summary>
        public object Tag;

    }
}
