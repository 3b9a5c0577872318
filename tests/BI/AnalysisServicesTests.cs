/*
 * Runs the Analysis Services side of the trace analyzer against a server described by an XML file,
 * and runs Trace against a SQL Server. Each test first copies that file so it can change its own
 * server without touching the others. The tests start, pause, restart, stop and delete traces
 * through AnalysisServicesTraceManager and check what the server lists. They browse databases,
 * cubes and dimensions through AnalysisServicesClient and Tools, and parse object names. They also
 * feed raw events into Trace to check that names become numbers, that the analyzer's own events
 * are held back, and that rows are saved in batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace BackEnd.Tests.BI
{
    public class AnalysisServicesTests
    {
        /// <summary>
        /// Copies server.xml from the output folder to a temp file named by a new GUID and sets
        /// ServerName to that path, so the server a test changes is its own.
        /// </summary>
        static RecentConnection NewServer()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.xml"), file);
            RecentConnection conn = new RecentConnection();
            conn.ServerName = file;
            conn.ServerType = ServerType.AnalysisServices;
            // Events are expected to carry this name in their DatabaseName column, and object
            // names such as "cube:Sales DW.Sales" start with it.
            conn.DatabaseName = "Sales DW";
            return conn;
        }

        /// <summary>
        /// Gives DiscoverBegin and DiscoverEnd the same columns, so one discover request should
        /// yield two events.
        /// </summary>
        static TraceStartOptions DiscoverOptions(string name, params string[] columns)
        {
            TraceStartOptions options = new TraceStartOptions();
            options.TraceName = name;
            options.TraceEvents.Add("DiscoverBegin", new List<string>(columns));
            options.TraceEvents.Add("DiscoverEnd", new List<string>(columns));
            return options;
        }

        [Fact]
        public void StartedTraceReceivesDiscoverEventsWithTheRequestedColumns()
        {
            RecentConnection conn = NewServer();
            SqlAnalysisServicesTraceSchema schema = new SqlAnalysisServicesTraceSchema();
            AnalysisServicesTraceManager manager = new AnalysisServicesTraceManager(conn, Path.GetTempPath(), schema);
            // The trace file path is the server file's path with ".trc" added.
            ITrace trace = manager.StartNewTrace(conn.ServerName + ".trc", DiscoverOptions("T1", "TextData", "DatabaseName"));
            List<Dictionary<string, object>> received = new List<Dictionary<string, object>>();
            trace.TraceEvent += delegate(object sender, TraceEventArgs e) { received.Add(e.Data); };

            // The handler must be attached before this call, since the asserts right after expect
            // both events already received.
            new AnalysisServicesClient(conn).GetDiscover("Sales");

            Assert.Equal(2, received.Count);
            // The two events arrive in order with class numbers 36 and 38.
            Assert.Equal(36, received[0]["EventClass"]);
            Assert.Equal(38, received[1]["EventClass"]);
            Assert.Equal("Sales DW", received[0]["DatabaseName"]);
            Assert.Contains("<CubeID>Sales</CubeID>", (string)received[0]["TextData"]);
            // SessionID was not requested, yet indexing the dictionary does not throw, so the key
            // is present with a null value.
            Assert.Null(received[0]["SessionID"]);
            Assert.Equal(2, trace.RowCount);
        }

        [Fact]
        public void PauseRestartStopAndDeleteChangeWhatTheServerLists()
        {
            RecentConnection conn = NewServer();
            AnalysisServicesTraceManager manager = new AnalysisServicesTraceManager(conn, Path.GetTempPath(), new SqlAnalysisServicesTraceSchema());
            ITrace trace = manager.StartNewTrace(conn.ServerName + ".trc", DiscoverOptions("T1", "TextData"));
            Assert.Equal(TraceState.Running, manager.GetTraceState(trace));

            manager.PauseTrace(trace);
            // A paused trace reports Stopped. After StopTrace it reports Unknown, because the
            // server no longer lists it.
            Assert.Equal(TraceState.Stopped, manager.GetTraceState(trace));
            manager.StartTrace(trace);
            Assert.Equal(TraceState.Running, manager.GetTraceState(trace));
            Assert.Single(manager.GetServerSideTraces());

            manager.StopTrace(trace);
            Assert.Equal(TraceState.Unknown, manager.GetTraceState(trace));
            Assert.Empty(manager.GetServerSideTraces());

            ITrace second = manager.StartNewTrace(conn.ServerName + ".trc", DiscoverOptions("T2", "TextData"));
            // The trace was started as "T2" but is deleted by "t2", so the name lookup is expected
            // to ignore case. Deleting also removes it from manager.Traces.
            manager.DeleteTrace("t2");
            Assert.Empty(manager.GetServerSideTraces());
            Assert.DoesNotContain(second, manager.Traces);
        }

        [Fact]
        public void TraceStartedThroughTheRecorderIsListedByTheServer()
        {
            RecentConnection conn = NewServer();
            AnalysisServicesTraceManager manager = new AnalysisServicesTraceManager(conn, Path.GetTempPath(), new SqlAnalysisServicesTraceSchema());

            // Starting from a new, empty connection returns null instead of an ITrace. The server
            // still lists the trace as running under its name.
            Assert.Null(manager.StartNewTrace(new RecentConnection(), DiscoverOptions("Recorded", "TextData")));

            List<ITrace> traces = manager.GetServerSideTraces();
            Assert.Single(traces);
            Assert.Equal("Recorded", traces[0].Name);
            Assert.Equal(TraceState.Running, traces[0].TraceState);
            // the events asked for reach the recorder's app domain
            XmlDocument server = new XmlDocument();
            server.Load(conn.ServerName);
            // The two Event nodes are DiscoverBegin and DiscoverEnd from DiscoverOptions.
            Assert.Equal(2, server.SelectNodes("//Trace/Event").Count);
        }

        [Fact]
        public void ServerIsBrowsedAndDescribed()
        {
            RecentConnection conn = NewServer();
            AnalysisServicesClient client = new AnalysisServicesClient(conn);
            List<Database> databases = client.GetDatabases();
            Assert.Equal(2, databases.Count);
            // Cubes and dimensions are filled into databases[0] by separate calls. The index 1
            // below means each list holds at least two entries.
            client.FillCubes(databases[0]);
            client.FillDimensions(databases[0]);
            Assert.Equal("Stock", databases[0].Cubes[1].Name);
            Assert.Equal("Product", databases[0].Dimensions[1].ID);

            // Object names take the form "type:database.object". An unknown cube yields an empty
            // table rather than an exception.
            DataTable properties = Tools.GetObjectProperties(conn, "cube:Sales DW.Sales");
            Assert.Contains(properties.Select("PropertyName = 'StorageMode'"), r => (string)r["Value"] == "Molap");
            Assert.Equal(0, Tools.GetObjectProperties(conn, "cube:Sales DW.Nothing").Rows.Count);

            // With no object type given, the discover returns a Cube element, so a cube is
            // expected. Server properties take a null name.
            XmlReader cube = client.GetDiscover("Stock");
            Assert.True(cube.ReadToFollowing("Cube"));
            Assert.Equal("Stock", cube.GetAttribute("ID"));
            XmlReader dimension = client.GetDiscover("Date", DiscoverObjectType.Dimension);
            Assert.True(dimension.ReadToFollowing("Dimension"));
            XmlReader server = client.GetDiscover(null, DiscoverObjectType.ServerProperties);
            Assert.True(server.ReadToFollowing("Server"));

            // A successful test also stores the server version on the connection. A path that does
            // not exist makes it throw rather than return false.
            Assert.True(Tools.TestConnection(conn));
            Assert.Equal("10.0.1600.22", conn["ServerVersion"]);
            conn.ServerName = conn.ServerName + ".missing";
            Assert.ThrowsAny<Exception>(() => Tools.TestConnection(conn));
        }

        [Fact]
        public void ObjectNamesAreParsed()
        {
            // After the colon come database, cube and any further part, split on dots. The short
            // name is the last part. A name without a colon comes back unchanged.
            Assert.Equal("Sales DW", Tools.GetDatabaseNameFromObjectName("cube:Sales DW.Sales"));
            Assert.Equal("Sales", Tools.GetCubeNameFromObjectName("cube:Sales DW.Sales"));
            Assert.Equal("Sales", Tools.GetCubeNameFromObjectName("measuregroup:Sales DW.Sales.Orders"));
            Assert.Equal("Date", Tools.GetDimensionNameFromObjectName("dimension:Sales DW.Date"));
            Assert.Equal("Agg1", Tools.GetAggregationNameFromObjectName("aggregation:Sales DW.Sales.Agg1"));
            Assert.Equal("Orders", Tools.GetShortObjectName("measuregroup:Sales DW.Sales.Orders"));
            Assert.Equal("plain", Tools.GetCubeNameFromObjectName("plain"));
        }

        /// <summary>
        /// Gives event class and subclass as names for OnTraceEvent to read. ApplicationName can be
        /// set to mark an event as the analyzer's own.
        /// </summary>
        class RawEvent
        {
            public string EventClass { get { return "DiscoverEnd"; } }
            public string EventSubclass { get { return "DISCOVER_XML_METADATA"; } }
            public string ApplicationName { get; set; }
        }

        [Fact]
        public void EventClassAndSubclassNamesBecomeTheirNumbers()
        {
            Trace trace = new Trace("T", "T");
            trace.Schema = new SqlAnalysisServicesTraceSchema();
            List<TraceEventArgs> received = new List<TraceEventArgs>();
            trace.TraceEvent += delegate(object sender, TraceEventArgs e) { received.Add(e); };

            // The second event names the analyzer as its application. Both events count toward
            // RowCount, but only the first is raised through TraceEvent.
            trace.OnTraceEvent(null, new RawEvent());
            RawEvent own = new RawEvent();
            own.ApplicationName = "Zalbemex Trace Analyzer";
            trace.OnTraceEvent(null, own);

            Assert.Single(received);
            Assert.Equal(38, received[0].Data["EventClass"]);
            Assert.Equal("DiscoverEnd", received[0].Data["EventClassName"]);
            // The subclass name DISCOVER_XML_METADATA is expected to become 31.
            Assert.Equal(31, received[0].Data["EventSubclass"]);
            Assert.Equal(2, trace.RowCount);
        }

        [Fact]
        public void RowsAreSavedToTheTableInBatchesOfFive()
        {
            // Start returns a connection to a SQL Server where the test can create its table.
            RecentConnection server = SqlServerStandIn.Start();
            DatabaseServices database = new DatabaseServices();
            database.ExecuteSql(server, "CREATE TABLE [dbo].[rows] ([EventClass] [nvarchar](128) NULL)");

            Trace trace = new Trace("T", "T");
            DataTable table = new DataTable();
            table.Columns.Add("EventClass", typeof(string));
            trace.DataTable = table;
            SqlDataAdapter adapter = new SqlDataAdapter();
            // The parameter's last argument is its source column, so each DataTable row's
            // EventClass value fills @EventClass on insert.
            adapter.InsertCommand = new SqlCommand("INSERT [dbo].[rows] ([EventClass]) VALUES (@EventClass)", new SqlConnection(DatabaseServices.GetConnectionString(server)));
            adapter.InsertCommand.Parameters.Add("@EventClass", SqlDbType.NVarChar, 128, "EventClass");
            trace.DataAdapter = adapter;

            for (int i = 0; i < 4; i++)
                trace.OnTraceEvent(null, new RawEvent());
            // Four rows stay cached in the DataTable and nothing is written yet.
            Assert.Equal(4, trace.CachedRowCount);
            Assert.Empty(database.ExecuteSql(server, "SELECT * FROM [rows]").Rows);

            // the fifth row sends the batch
            trace.OnTraceEvent(null, new RawEvent());
            // The fifth row sends the batch through the adapter. The cache count returns to 0 and
            // the DataTable is emptied.
            Assert.Equal(0, trace.CachedRowCount);
            Assert.Empty(table.Rows);
            DataTable saved = database.ExecuteSql(server, "SELECT EventClass FROM [rows]");
            Assert.Equal(5, saved.Rows.Count);
            // No Schema is set on this trace, and the saved value is the class name string, not
            // its number.
            Assert.Equal("DiscoverEnd", saved.Rows[4][0]);
        }
    }
}
