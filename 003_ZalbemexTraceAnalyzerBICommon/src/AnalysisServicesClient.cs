/*
 * Wraps a server object that is built from a RecentConnection when the client is constructed, and
 * forwards catalog queries and trace commands to Tools using that server. Server trace objects are
 * handled through reflection. CreateServerTrace fetches a trace by id and name, can point it at a
 * log file, adds the requested event classes and their columns, commits the changes with Update,
 * wraps the result as an ITrace and then starts it. Traces handed back to callers carry the stored
 * connection, so later operations can reach the same server.
 */
using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using System.Xml;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using System.Reflection;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class AnalysisServicesClient
    {
        RecentConnection _connection;
        object _server;
        /// <summary>
        /// Stays null when the one-argument constructor is used, so traces from CreateServerTrace
        /// then get a null Schema.
        /// </summary>
        TraceAnalyzer.Common.TraceManagement.Schema.ITraceSchema _schema;

        public AnalysisServicesClient(RecentConnection connection)
        {
            _connection = connection;
            _server = Tools.CreateServerInstance(connection);
        }

        /// <summary>
        /// Use this overload when returned traces need a schema attached.
        /// </summary>
        public AnalysisServicesClient(RecentConnection connection, TraceAnalyzer.Common.TraceManagement.Schema.ITraceSchema schema)
        {
            _connection = connection;
            _server = Tools.CreateServerInstance(connection);
            _schema = schema;
        }

        public void FillCubes(Database database)
        {
            Tools.FillCubes(_server, database);
        }

        public void FillDimensions(Database database)
        {
            Tools.FillDimensions(_server, database);
        }

        public List<Database> GetDatabases()
        {
            return Tools.GetDatabases(_server);
        }

        public XmlReader GetDiscover(string cubeID)
        {
            // Always discovers a cube in the connection's DatabaseName. The overload below lets
            // the caller choose the object type.
            return Tools.GetDiscover(_server,_connection.DatabaseName,cubeID,DiscoverObjectType.Cube);
        }

        public XmlReader GetDiscover(string objectID, DiscoverObjectType objType)
        {
          return  Tools.GetDiscover(_server, _connection.DatabaseName, objectID, objType);
           
        }

        public ITrace CreateServerTrace(string traceId, object traceLocation, TraceStartOptions options)
        {

            //Location can be RecentConnection or a string
            //if RecentConnection, an SQLTrace object will be created
            //if its a string, it will be a filename
            
            string logFile=string.Empty;

            // Only a string location becomes the log file. A RecentConnection location leaves
            // logFile empty, so the file properties below are not set.
            if (traceLocation is string)
            {
                logFile = traceLocation.ToString();
            }

            string logName = options.TraceName;

            object trc = Tools.GetServerTraceObject(_server, traceId, logName);

            if (!string.IsNullOrEmpty(logFile))
            {
                trc.GetType().GetProperty("LogFileName").SetValue(trc, logFile, null);
                // The log file size is always set to 10 whenever a log file is given.
                trc.GetType().GetProperty("LogFileSize").SetValue(trc, 10, null); 
            }

            //use the Events collection to add events
            System.Reflection.PropertyInfo prop = trc.GetType().GetProperty("Events");

            object eventCollection = prop.GetValue(trc, null);

            Type eventCollType = eventCollection.GetType();


            // Resolves the Add overload that takes Tools.TraceEventClassType, so events can be
            // added without a compile-time reference to the collection type.
            MethodInfo eventAddMethod = eventCollType.GetMethod("Add", new Type[] { Tools.TraceEventClassType });


            //foreach supplied event, add events to trace

            foreach (KeyValuePair<string, List<string>> evKV in options.TraceEvents)
            {

                // A failure while adding one event is swallowed. That event and all of its columns
                // are skipped, and the remaining events are still processed.
                try
                {
                    object evt = eventAddMethod.Invoke(eventCollection, new object[] { Tools.GetTraceEventClassEnum(evKV.Key) });



                    //foreach column required, add column to evt

                    object eventColumns = evt.GetType().GetProperty("Columns").GetValue(evt, null);

                    Type eventColumnsType = eventColumns.GetType();

                    MethodInfo columnAddMethod = eventColumnsType.GetMethod("Add", new Type[] { Tools.TraceColumnType });

                    for (int i = 0; i < evKV.Value.Count; i++)
                    {

                        string colName = evKV.Value[i];

                        try
                        {

                            // If GetTraceColumnEnum throws, colInstance stays null and the column
                            // is skipped. For example, with columns ["A", "B"] where B cannot be
                            // resolved, only A is added.
                            object colInstance = null;

                            try
                            {
                                colInstance = Tools.GetTraceColumnEnum(colName);
                            }
                            catch
                            { }

                            if (colInstance != null)
                            {
                                columnAddMethod.Invoke(eventColumns, new object[] {colInstance});
                            }

                        }
                        catch
                        {

                        }
                    }
                }
                catch
                { }

            }

            //commit trace changes to server

            Type traceType = trc.GetType();

            // Runs after every event and column has been added, so the changes are committed
            // together before Tools.StartTrace starts the trace.
            traceType.GetMethod("Update", new Type[] { }).Invoke(trc, new Object[] {});

            //create a wrapper around trc object
            ITrace newTrace = Tools.CreateTraceObjectWrapper(trc);


            //start the trace
            Tools.StartTrace(_server, traceId);

            newTrace.ServerConnection = _connection;
            newTrace.Schema = _schema;

            // TraceTableConnection is set only for a RecentConnection location. A trace written to
            // a file leaves it unset.
            if (traceLocation is RecentConnection)
            {
                newTrace.TraceTableConnection = (RecentConnection)traceLocation;

            }


            return newTrace;


        }

        public void StartTrace(string traceId)
        {
            Tools.StartTrace(_server, traceId);
        }

        public void StopTrace(string traceId)
        {
            Tools.StopTrace(_server, traceId);
        }

        public void PauseTrace(string traceId){
            Tools.PauseTrace(_server, traceId);
        }

        public void UpdateTraceInformation(Trace trace)
        {
            // A null result means no matching trace was found, and the state becomes Unknown.
            object analysisTrace = Tools.GetServerTraceObject(_server, trace.ID, trace.Name, false);

            if (analysisTrace != null)
            {
                // IsStarted is read by reflection and cast to bool. True maps to Running and false
                // maps to Stopped.
                bool isStarted = (bool)analysisTrace.GetType().GetProperty("IsStarted").GetValue(analysisTrace, null);
                if (isStarted)
                {
                    trace.TraceState = TraceState.Running;
                }
                else
                    trace.TraceState = TraceState.Stopped;
            }
            else
            {
                trace.TraceState = TraceState.Unknown;
            }
        }

        public List<ITrace> GetServerTraces()
        {
            //Set server connection on all traces so that caller
            //can access these connection for more operations

            List<ITrace> traces = Tools.GetTraces(_server);

            // Only ServerConnection is set on these traces. Schema is left as Tools.GetTraces
            // returned it.
            for (int i = 0; i < traces.Count; i++)
            {
                traces[i].ServerConnection = _connection;
            }



            return traces;
        }

        public void DeleteTrace(string traceId)
        {
            Tools.DeleteTrace(_server, traceId);
        }

        /// <summary>
        /// Exposes the connection passed to the constructor.
        /// </summary>
        public RecentConnection Connection
        {
            get { return _connection; }
        } 


    }
}
