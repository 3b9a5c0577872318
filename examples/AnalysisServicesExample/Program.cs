/*
 * Runs a sample against a server file copied to a temp folder. It lists each database's cubes and
 * dimensions, then starts a trace of DiscoverBegin and DiscoverEnd events and makes one discover
 * call while the trace runs. Finally it stops and deletes the trace and saves the manager's trace
 * list.
 */
using System;
using System.IO;
using System.Xml;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

// Browses the stand-in Analysis Services server and traces the discover requests made to it.
class Program
{
    static void Main()
    {
        string dir = Path.Combine(Path.GetTempPath(), "AnalysisServicesExample");
        Directory.CreateDirectory(dir);
        string serverFile = Path.Combine(dir, "server.xml");
        // The overwrite flag lets each run start again from the server.xml copied beside the
        // program.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.xml"), serverFile, true);

        RecentConnection conn = new RecentConnection();
        // The server name holds the copied file's path rather than a host name.
        conn.ServerName = serverFile;
        conn.ServerType = ServerType.AnalysisServices;
        conn.DatabaseName = "Sales DW";

        AnalysisServicesClient client = new AnalysisServicesClient(conn);
        foreach (Database db in client.GetDatabases())
        {
            // Cubes and dimensions are filled for each database before the loop reads their
            // counts.
            client.FillCubes(db);
            client.FillDimensions(db);
            Console.WriteLine("Database " + db.Name + ": " + db.Cubes.Count + " cubes, " + db.Dimensions.Count + " dimensions");
            foreach (Cube cube in db.Cubes)
                Console.WriteLine("  cube " + cube.Name);
            foreach (Dimension dimension in db.Dimensions)
                Console.WriteLine("  dimension " + dimension.Name);
        }

        SqlAnalysisServicesTraceSchema schema = new SqlAnalysisServicesTraceSchema();
        AnalysisServicesTraceManager manager = new AnalysisServicesTraceManager(conn, dir, schema);
        manager.Load();

        TraceStartOptions options = new TraceStartOptions();
        options.TraceName = "Example trace";
        // Each event is registered with the column list the schema keeps under the same event
        // name.
        options.TraceEvents.Add("DiscoverBegin", schema.EventColumns["DiscoverBegin"]);
        options.TraceEvents.Add("DiscoverEnd", schema.EventColumns["DiscoverEnd"]);
        ITrace trace = manager.StartNewTrace(Path.Combine(dir, "example.trc"), options);
        // The handler is attached after the trace starts, so it prints only events raised after
        // this point, such as those from the discover call below.
        trace.TraceEvent += delegate(object sender, TraceEventArgs e)
        {
            Console.WriteLine("Event " + e.Data["EventClassName"] + " (" + e.Data["EventClass"] + ") on " + e.Data["DatabaseName"] + ": " + e.Data["TextData"]);
        };
        Console.WriteLine("Started " + trace.Name + " (" + manager.GetTraceState(trace) + ")");

        XmlReader metadata = client.GetDiscover("Sales");
        metadata.ReadToFollowing("Cube");
        Console.WriteLine("Metadata of cube " + metadata.GetAttribute("Name"));

        // Stop, delete and save run in this order before the traces left on the server are
        // counted.
        manager.StopTrace(trace);
        manager.DeleteTrace(trace);
        manager.Save();
        Console.WriteLine("Stopped; " + manager.GetServerSideTraces().Count + " traces left on the server; trace list saved.");
    }
}
