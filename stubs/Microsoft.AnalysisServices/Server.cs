// Stand-in for AMO's Server (Microsoft.AnalysisServices): an in-process Analysis Services server whose
// content is the XML file named by the connection's Data Source. The file holds the databases with
// their cubes and dimensions, and the trace definitions with their started state, so every
// connection to the same file sees the same traces. The server answers DISCOVER_XML_METADATA from
// the file and raises DiscoverBegin/DiscoverEnd trace events for each such request it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    public class Server
    {
        private string _file;
        private string _sessionId;
        private StringBuilder _request;
        private XmlWriter _requestWriter;

        /// <summary>
        /// Takes Data Source as the path of an existing XML file and makes a new session ID, unlike
        /// AMO, which connects to a running server.
        /// </summary>
        public void Connect(string connectionString)
        {
            string file = null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Compare(part.Substring(0, eq).Trim(), "Data Source", true) == 0)
                    file = part.Substring(eq + 1).Trim();
            }
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new InvalidOperationException("A connection cannot be made. Ensure that the server '" + file + "' is running.");
            _file = Path.GetFullPath(file);
            _sessionId = Guid.NewGuid().ToString().ToUpper();
        }

        public void Disconnect()
        {
            _file = null;
        }

        public string SessionID
        {
            get { return _sessionId; }
        }

        public string Version
        {
            get { return Load().DocumentElement.GetAttribute("Version"); }
        }

        /// <summary>
        /// Read anew from the file on each access, unlike AMO, which returns the same collection
        /// each time.
        /// </summary>
        public NamedObjectCollection<Database> Databases
        {
            get
            {
                List<Database> list = new List<Database>();
                foreach (XmlElement e in Load().DocumentElement.SelectNodes("Database"))
                    list.Add(new Database(e));
                return new NamedObjectCollection<Database>(list);
            }
        }

        public TraceCollection Traces
        {
            get { return new TraceCollection(this); }
        }

        /// <summary>
        /// The type is ignored here, unlike AMO, where it sets the kind of request; whatever is
        /// written is buffered in memory for EndXmlaRequest.
        /// </summary>
        public XmlWriter StartXmlaRequest(int type)
        {
            _request = new StringBuilder();
            _requestWriter = XmlWriter.Create(_request);
            return _requestWriter;
        }

        /// <summary>
        /// Serves the DISCOVER_XML_METADATA request written since StartXmlaRequest: the restricted
        /// cube or dimension of a database, or the whole server.
        /// </summary>
        public XmlReader EndXmlaRequest()
        {
            _requestWriter.WriteEndDocument();
            _requestWriter.Close();
            XmlDocument request = new XmlDocument();
            request.LoadXml(_request.ToString());
            // A request without a Discover element fails here, unlike AMO, which sends any XMLA
            // request to the server.
            XmlElement discover = (XmlElement)request.GetElementsByTagName("Discover")[0];
            string databaseId = RequestValue(request, "DatabaseID");
            DateTime start = DateTime.Now;
            XmlElement root = Load().DocumentElement;

            Dictionary<TraceColumn, object> values = new Dictionary<TraceColumn, object>();
            values[TraceColumn.EventSubclass] = 31;
            values[TraceColumn.TextData] = discover["Restrictions"] == null ? "" : discover["Restrictions"].InnerXml;
            values[TraceColumn.RequestProperties] = discover["Properties"] == null ? "" : discover["Properties"].InnerXml;
            values[TraceColumn.DatabaseName] = databaseId;
            values[TraceColumn.SessionID] = _sessionId;
            values[TraceColumn.StartTime] = start;
            values[TraceColumn.CurrentTime] = start;
            values[TraceColumn.ServerName] = root.GetAttribute("Name");
            Raise(TraceEventClass.DiscoverBegin, values);

            XmlElement found = root;
            if (databaseId != null)
            {
                found = Find(root, "Database", databaseId);
                if (found != null && RequestValue(request, "CubeID") != null)
                    found = Find(found, "Cube", RequestValue(request, "CubeID"));
                else if (found != null && RequestValue(request, "DimensionID") != null)
                    found = Find(found, "Dimension", RequestValue(request, "DimensionID"));
            }
            if (found == null)
                throw new InvalidOperationException("The object was not found on the server.");

            XmlElement metadata = (XmlElement)found.CloneNode(true);
            foreach (XmlNode traces in metadata.SelectNodes("Traces"))
                metadata.RemoveChild(traces);
            string answer = "<return xmlns=\"urn:schemas-microsoft-com:xml-analysis\"><root><row><METADATA>"
                + metadata.OuterXml + "</METADATA></row></root></return>";

            values[TraceColumn.CurrentTime] = DateTime.Now;
            values[TraceColumn.EndTime] = DateTime.Now;
            values[TraceColumn.Duration] = (long)(DateTime.Now - start).TotalMilliseconds;
            Raise(TraceEventClass.DiscoverEnd, values);

            return XmlReader.Create(new StringReader(answer));
        }

        private static string RequestValue(XmlDocument request, string name)
        {
            XmlNodeList nodes = request.GetElementsByTagName(name);
            return nodes.Count == 0 ? null : nodes[0].InnerText;
        }

        private static XmlElement Find(XmlElement parent, string kind, string id)
        {
            foreach (XmlElement e in parent.SelectNodes(kind))
                if (e.GetAttribute("ID") == id)
                    return e;
            return null;
        }

        /// <summary>
        /// Hands the event to every started trace of this server that holds its event class, with
        /// the columns that trace asked for.
        /// </summary>
        private void Raise(TraceEventClass eventClass, Dictionary<TraceColumn, object> values)
        {
            foreach (Trace trace in Trace.Listeners(_file))
            {
                XmlElement definition = TraceDefinition(trace.ID);
                if (definition == null || definition.GetAttribute("IsStarted") != "true")
                    continue;
                foreach (XmlElement ev in definition.SelectNodes("Event"))
                {
                    if (ev.GetAttribute("ID") != ((int)eventClass).ToString())
                        continue;
                    Dictionary<TraceColumn, object> asked = new Dictionary<TraceColumn, object>();
                    asked[TraceColumn.EventSubclass] = values[TraceColumn.EventSubclass];
                    foreach (XmlElement column in ev.SelectNodes("Column"))
                    {
                        TraceColumn id = (TraceColumn)int.Parse(column.GetAttribute("ID"));
                        if (values.ContainsKey(id))
                            asked[id] = values[id];
                    }
                    trace.RaiseEvent(new TraceEventArgs(eventClass, asked));
                }
            }
        }

        #region The server file

        private static object _fileLock = new object();

        internal XmlDocument Load()
        {
            if (_file == null)
                throw new InvalidOperationException("The server is not connected.");
            lock (_fileLock)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(_file);
                return doc;
            }
        }

        internal void Save(XmlDocument doc)
        {
            lock (_fileLock)
            {
                doc.Save(_file);
            }
        }

        internal string FileName
        {
            get { return _file; }
        }

        internal XmlElement TraceDefinition(string id)
        {
            XmlElement traces = Load().DocumentElement["Traces"];
            return traces == null ? null : Find(traces, "Trace", id);
        }

        #endregion
    }
}
