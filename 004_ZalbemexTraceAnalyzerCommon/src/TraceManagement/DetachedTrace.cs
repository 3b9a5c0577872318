/*
 * Implements ITrace as a record of a trace's data. It holds the name and ID given at construction,
 * server and trace-table connections, a SQL data adapter and table, a schema, times and a row
 * count, mostly behind get/set properties over private fields. A few members are computed or fixed
 * rather than stored: Duration subtracts StartTime from EndTime, CachedRowCount returns zero and
 * the TraceState getter returns Stopped. OnTraceEvent and OnStop have empty bodies, so nothing in
 * the class reacts to trace activity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    /// <summary>
    /// Object used to communicate with trace table that is currently running or has stopped. 
    /// </summary>
    public class DetachedTrace : ITrace
    {
        #region Constructors
        /// <summary>
        /// Only the name and ID are set here. The connections, adapter, table and schema stay null
        /// until they are assigned.
        /// </summary>
        public DetachedTrace(string name, string id)
        {
            _name = name;
            _id = id;
        }
        #endregion


        #region Members
        #region Events
        public event TraceEventHandler TraceEvent;
        public event TraceEventHandler FormatEvent;
        #endregion
        #endregion


        #region Methods
        #region OnTraceEvent
        /// <summary>
        /// Gets called where trace listens for events that happen within trace.
        /// </summary>
        public void OnTraceEvent(object sender, object e)
        {

        }
        #endregion
        #endregion


        #region Fields
        string _name;
        string _id;

        string _logFileName = string.Empty;

        /// <summary>
        /// This field has no initializer, so StopTime reads DateTime's default value until it is
        /// set.
        /// </summary>
        System.DateTime _stopTime;
        bool _autoRestart = false;

        TraceState _traceState = TraceState.Stopped;

        /// <summary>
        /// Both start and end begin at TAUtils.MinTime, so Duration reads zero until either of them
        /// is assigned.
        /// </summary>
        DateTime _startTime = TAUtils.MinTime;
		DateTime _endTime = TAUtils.MinTime;
		
		/// <summary>
		/// The null initializer applies only to _tableConn. _conn also starts as null, as every
		/// reference field does by default.
		/// </summary>
		RecentConnection _conn, _tableConn = null;
        SqlDataAdapter _adapter;
        DataTable _table;
        ITraceSchema _schema;
        int _rowCount;
        #endregion


        #region Properties
        /// <summary>
        /// Path of trace log file (on server)
        /// </summary>
        public string LogFileName
        {
            get { return _logFileName; }
            set { _logFileName = value; }
        }

        #region Tag for storing custom objects in the ITrace class
        /// <summary>
        /// Tag is a public field rather than a property, so callers read and write it directly.
        /// </summary>
        public object Tag;
        #endregion


        #region StopTime
        ///<summary>
        ///Time to stop the trace.  
        ///</summary>
        public System.DateTime StopTime
        {
            get { return _stopTime; }
            set { _stopTime = value; }
        }
        #endregion


        #region AutoRestart
        /// <summary>
        /// Indicates that the trace should restart at the time specified in StopTime.
        /// </summary>
        public bool AutoRestart
        {
            get { return _autoRestart; }
            set { _autoRestart = value; }
        }
        #endregion


        #region SQL Server connection
        /// <summary>
        /// Connection to SQL Server
        /// </summary>
        public RecentConnection ServerConnection
        {
            get
            {
                return _conn;
            }
            set
            {
                _conn = value;
            }
        }
        #endregion


        #region Trace table connection
        /// <summary>
        /// Connection to trace table
        /// </summary>
        public RecentConnection TraceTableConnection
        {
            get
            {
                return _tableConn;
            }
            set
            {
                _tableConn = value;
            }
        }
        #endregion


        #region Data adapter
        public System.Data.IDataAdapter DataAdapter
        {
            get { return _adapter; }
            // The "as" cast stores null for any adapter that isn't a SqlDataAdapter, so assigning
            // another IDataAdapter type clears the property.
            set { _adapter = value as SqlDataAdapter; }
        }
        #endregion


        #region Data table
        public System.Data.DataTable DataTable
        {
            get { return _table; }
            set { _table = value; }
        }
        #endregion


        #region Trace State
        /// <summary>
        /// Indicates whether the trace is currently running or not.
        /// </summary>
        public TraceState TraceState
        {
            get
            {
                // The getter returns Stopped whatever was last assigned. The setter writes
                // _traceState, which this getter does not read.
                return TraceState.Stopped;
            }
            set
            {
                _traceState = value;
            }
        }
        #endregion
        #endregion


        #region ITrace Members
        #region Name
        public string Name
        {
            get
            {
                return _name;
            } 
            set
            {
                _name = value;
            }
        }
        #endregion

        #region ID
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        #endregion
        #endregion

        #region StartTime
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
        #endregion

        #region EndTime
        /// <summary>
        /// End of capture (actual)
        /// </summary>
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
        #endregion

        #region Duration
        /// <summary>
        /// Time difference between EndTime and StartTime
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Duration is computed on each read, not stored. If EndTime is earlier than
                // StartTime the span is negative: a start at 10:05 and an end at 10:00 give minus
                // five minutes.
                return _endTime.Subtract(_startTime);
            }
        }
        #endregion

        #region Schema
        /// <summary>
        /// Allows styling of trace output
        /// </summary>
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
        #endregion


        #region Trace Row Counts

        #region RowCount
        /// <summary>
        /// Total number of rows (persistent)
        /// </summary>
        public int RowCount
        {
            get
            {
                // The value changes only through the setter. Filling DataTable does not update it.
                return _rowCount;
            }
            set
            {
                _rowCount = value;
            }
        }
        #endregion


        #region CachedRowCount
        /// <summary>
        /// Number of temporary rows (trace_start)
        /// </summary>
        public int CachedRowCount
        {
            get
            {
                // CachedRowCount is fixed at zero and, unlike RowCount, has no setter.
                return 0;
            }
        }
        #endregion
        #endregion

        #region OnStop (event fired when trace is stopped)
        /// <summary>
        /// OnStop has an empty body, so stopping leaves the connections, adapter and table as they
        /// were assigned.
        /// </summary>
        public void OnStop()
        {

        }
        #endregion
    }
}
