// Stand-in for AMO's traces (Microsoft.AnalysisServices): trace definitions kept in the stand-in
// server's XML file, their events and columns, and the OnEvent notification raised by the server.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    public delegate void TraceEventHandler(object sender, TraceEventArgs e);

    public class TraceCollection
    {
        private Server _server;

        internal TraceCollection(Server server)
        {
            _server = server;
        }

        private XmlNodeList Definitions()
        {
            XmlElement traces = _server.Load().DocumentElement["Traces"];
            return traces == null ? new XmlDocument().ChildNodes : traces.SelectNodes("Trace");
        }

        public int Count
        {
            get { return Definitions().Count; }
        }

        public Trace this[int index]
        {
            // Each access builds a new Trace from the file, unlike AMO, which returns the same
            // object each time, so handlers and unsaved changes on one copy are not on the next.
            get { return new Trace(_server, (XmlElement)Definitions()[index]); }
        }

        public Trace this[string id]
        {
            get
            {
                XmlElement definition = _server.TraceDefinition(id);
                if (definition == null)
                    throw new ArgumentException("The trace '" + id + "' does not exist on the server.");
                return new Trace(_server, definition);
            }
        }

        /// <summary>
        /// The new trace is not put in the collection here, unlike AMO, where Add puts it there at
        /// once; it appears only after Update writes it to the file.
        /// </summary>
        public Trace Add(string name, string id)
        {
            return new Trace(_server, name, id);
        }
    }

    public class Trace
    {
        private static List<Trace> _listeners = new List<Trace>();

        private Server _server;
        private string _id;
        private string _name;
        private string _logFileName = string.Empty;
        private int _logFileSize;
        private DateTime _stopTime;
        private bool _autoRestart;
        private TraceEventCollection _events = new TraceEventCollection();
        private TraceEventHandler _onEvent;

        internal Trace(Server server, string name, string id)
        {
            _server = server;
            _name = name;
            _id = id;
        }

        internal Trace(Server server, XmlElement definition)
            : this(server, definition.GetAttribute("Name"), definition.GetAttribute("ID"))
        {
            _logFileName = definition.GetAttribute("LogFileName");
            _logFileSize = int.Parse(definition.GetAttribute("LogFileSize"));
            _stopTime = XmlConvert.ToDateTime(definition.GetAttribute("StopTime"), XmlDateTimeSerializationMode.RoundtripKind);
            _autoRestart = definition.GetAttribute("AutoRestart") == "true";
            foreach (XmlElement ev in definition.SelectNodes("Event"))
            {
                TraceEvent traceEvent = _events.Add((TraceEventClass)int.Parse(ev.GetAttribute("ID")));
                foreach (XmlElement column in ev.SelectNodes("Column"))
                    traceEvent.Columns.Add((TraceColumn)int.Parse(column.GetAttribute("ID")));
            }
        }

        public string ID { get { return _id; } }
        public string Name { get { return _name; } }
        public string LogFileName { get { return _logFileName; } set { _logFileName = value; } }
        public int LogFileSize { get { return _logFileSize; } set { _logFileSize = value; } }
        public DateTime StopTime { get { return _stopTime; } set { _stopTime = value; } }
        public bool AutoRestart { get { return _autoRestart; } set { _autoRestart = value; } }
        public TraceEventCollection Events { get { return _events; } }

        /// <summary>
        /// Read from the server, so a trace started through another connection shows as started.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                XmlElement definition = _server.TraceDefinition(_id);
                return definition != null && definition.GetAttribute("IsStarted") == "true";
            }
        }

        /// <summary>
        /// Writes this definition to the server, replacing the one with the same ID.
        /// </summary>
        public void Update()
        {
            XmlDocument doc = _server.Load();
            XmlElement traces = doc.DocumentElement["Traces"];
            if (traces == null)
                traces = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Traces"));
            XmlElement definition = doc.CreateElement("Trace");
            definition.SetAttribute("ID", _id);
            definition.SetAttribute("Name", _name);
            definition.SetAttribute("LogFileName", _logFileName);
            definition.SetAttribute("LogFileSize", _logFileSize.ToString());
            definition.SetAttribute("StopTime", XmlConvert.ToString(_stopTime, XmlDateTimeSerializationMode.RoundtripKind));
            definition.SetAttribute("AutoRestart", _autoRestart ? "true" : "false");
            definition.SetAttribute("IsStarted", IsStarted ? "true" : "false");
            foreach (TraceEvent traceEvent in _events)
            {
                XmlElement ev = (XmlElement)definition.AppendChild(doc.CreateElement("Event"));
                ev.SetAttribute("ID", ((int)traceEvent.EventID).ToString());
                foreach (TraceColumn column in traceEvent.Columns)
                    ((XmlElement)ev.AppendChild(doc.CreateElement("Column"))).SetAttribute("ID", ((int)column).ToString());
            }
            foreach (XmlElement old in traces.SelectNodes("Trace"))
                if (old.GetAttribute("ID") == _id)
                    traces.RemoveChild(old);
            traces.AppendChild(definition);
            _server.Save(doc);
        }

        /// <summary>
        /// Only marks the definition started in the file, unlike AMO, where Start begins the trace
        /// on the server; events then come only when this stub's server serves a Discover request.
        /// </summary>
        public void Start()
        {
            SetStarted(true);
        }

        public void Stop()
        {
            SetStarted(false);
        }

        public void Drop()
        {
            XmlDocument doc = _server.Load();
            XmlElement definition = Definition(doc);
            definition.ParentNode.RemoveChild(definition);
            _server.Save(doc);
        }

        private void SetStarted(bool started)
        {
            XmlDocument doc = _server.Load();
            Definition(doc).SetAttribute("IsStarted", started ? "true" : "false");
            _server.Save(doc);
        }

        private XmlElement Definition(XmlDocument doc)
        {
            XmlElement traces = doc.DocumentElement["Traces"];
            if (traces != null)
                foreach (XmlElement definition in traces.SelectNodes("Trace"))
                    if (definition.GetAttribute("ID") == _id)
                        return definition;
            throw new InvalidOperationException("The trace '" + _id + "' does not exist on the server.");
        }

        public event TraceEventHandler OnEvent
        {
            add
            {
                _onEvent += value;
                lock (_listeners)
                    if (!_listeners.Contains(this))
                        _listeners.Add(this);
            }
            remove
            {
                _onEvent -= value;
            }
        }

        internal static List<Trace> Listeners(string file)
        {
            List<Trace> result = new List<Trace>();
            lock (_listeners)
                foreach (Trace trace in _listeners)
                    if (trace._onEvent != null && trace._server.FileName == file)
                        result.Add(trace);
            return result;
        }

        internal void RaiseEvent(TraceEventArgs e)
        {
            TraceEventHandler handler = _onEvent;
            if (handler != null)
                handler(this, e);
        }
    }

    public class TraceEventCollection : List<TraceEvent>
    {
        public new TraceEvent Add(TraceEventClass eventClass)
        {
            TraceEvent traceEvent = new TraceEvent(eventClass);
            base.Add(traceEvent);
            return traceEvent;
        }
    }

    public class TraceEvent
    {
        private TraceEventClass _eventID;
        private TraceColumnCollection _columns = new TraceColumnCollection();

        internal TraceEvent(TraceEventClass eventID)
        {
            _eventID = eventID;
        }

        public TraceEventClass EventID { get { return _eventID; } }
        public TraceColumnCollection Columns { get { return _columns; } }
    }

    public class TraceColumnCollection : List<TraceColumn>
    {
        public new void Add(TraceColumn column)
        {
            base.Add(column);
        }
    }

    /// <summary>
    /// One trace event with its class, subclass and the values of the columns its trace asked
    /// for; other columns read as null.
    /// </summary>
    public class TraceEventArgs : EventArgs
    {
        private TraceEventClass _eventClass;
        private Dictionary<TraceColumn, object> _values;

        internal TraceEventArgs(TraceEventClass eventClass, Dictionary<TraceColumn, object> values)
        {
            _eventClass = eventClass;
            _values = values;
        }

        public object this[TraceColumn column]
        {
            get
            {
                object value;
                return _values.TryGetValue(column, out value) ? value : null;
            }
        }

        public TraceEventClass EventClass { get { return _eventClass; } }
        public int EventSubclass { get { return (int)this[TraceColumn.EventSubclass]; } }
        public string TextData { get { return (string)this[TraceColumn.TextData]; } }
        public string DatabaseName { get { return (string)this[TraceColumn.DatabaseName]; } }
        public string SessionID { get { return (string)this[TraceColumn.SessionID]; } }
        public string ServerName { get { return (string)this[TraceColumn.ServerName]; } }
        public string RequestProperties { get { return (string)this[TraceColumn.RequestProperties]; } }
        public DateTime? StartTime { get { return (DateTime?)this[TraceColumn.StartTime]; } }
        public DateTime? CurrentTime { get { return (DateTime?)this[TraceColumn.CurrentTime]; } }
        public DateTime? EndTime { get { return (DateTime?)this[TraceColumn.EndTime]; } }
        public long? Duration { get { return (long?)this[TraceColumn.Duration]; } }
    }

    public enum TraceColumn
    {
        EventClass = 0, EventSubclass = 1, CurrentTime = 2, StartTime = 3, EndTime = 4, Duration = 5,
        CpuTime = 6, JobID = 7, SessionType = 8, ProgressTotal = 9, IntegerData = 10, ObjectID = 11,
        ObjectType = 12, ObjectName = 13, ObjectPath = 14, ObjectReference = 15, Severity = 22,
        Success = 23, Error = 24, ConnectionID = 25, DatabaseName = 28, NTUserName = 32,
        NTDomainName = 33, ClientHostName = 35, ClientProcessID = 36, ApplicationName = 37,
        SessionID = 39, NTCanonicalUserName = 40, Spid = 41, TextData = 42, ServerName = 43,
        RequestParameters = 44, RequestProperties = 45
    }

    public enum TraceEventClass
    {
        AuditLogin = 1, AuditLogout = 2, AuditServerStartsAndStops = 4, ProgressReportBegin = 5,
        ProgressReportEnd = 6, ProgressReportCurrent = 7, ProgressReportError = 8, QueryBegin = 9,
        QueryEnd = 10, QuerySubcube = 11, QuerySubcubeVerbose = 12, CommandBegin = 15, CommandEnd = 16,
        Error = 17, AuditObjectPermission = 18, AuditBackupRestore = 19, ServerStateDiscoverBegin = 33,
        ServerStateDiscoverData = 34, ServerStateDiscoverEnd = 35, DiscoverBegin = 36, DiscoverEnd = 38,
        Notification = 39, UserDefined = 40, ExistingConnection = 41, ExistingSession = 42,
        SessionInitialize = 43, Deadlock = 50, LockTimeout = 51, GetDataFromAggregation = 60,
        GetDataFromCache = 61, QueryCubeBegin = 70, QueryCubeEnd = 71, CalculateNonEmptyBegin = 72,
        CalculateNonEmptyCurrent = 73, CalculateNonEmptyEnd = 74, SerializeResultsBegin = 75,
        SerializeResultsCurrent = 76, SerializeResultsEnd = 77, ExecuteMdxScriptBegin = 78,
        ExecuteMdxScriptCurrent = 79, ExecuteMdxScriptEnd = 80, QueryDimension = 81
    }
}
