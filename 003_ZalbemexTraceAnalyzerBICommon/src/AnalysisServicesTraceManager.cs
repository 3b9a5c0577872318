/*
 * Drives traces on an Analysis Services server through an AnalysisServicesClient built from the
 * constructor's connection and schema, and adds each trace it creates to the base class's Traces
 * list. Start, pause, state and delete requests go to the client by trace ID, and the trace's own
 * times and state are updated afterwards. Stopping runs on a worker thread while a progress dialog
 * is shown, and that worker ends by calling the trace's OnStop. The repository overload of
 * StartNewTrace first asks GetServiceTraceManager for a recorder service and hands the request to
 * it.
 */
using System;
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.BI.Common.Forms;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class AnalysisServicesTraceManager : TraceManagerBase
    {
        /// <summary>
        /// Kept so StartNewTrace can pass the server name to the recorder service.
        /// </summary>
        RecentConnection _conn;
        AnalysisServicesClient _client;
        AnalysisServicesTraceServer _server;

        public AnalysisServicesTraceManager(RecentConnection conn, string path, ITraceSchema schema)
            : base(conn, path)
        {
            _conn = conn;
            _client = new AnalysisServicesClient(_conn, schema);
        }

        public override List<ITrace> GetServerSideTraces()
        {
            return _client.GetServerTraces();
        }

        public override void StartTrace(ITrace trace)
        {
            _client.StartTrace(trace.ID);

            // Only an unset start time, at or below TAUtils.MinTime, is replaced, so restarting a
            // trace keeps its first start time.
            if (trace.StartTime <= TAUtils.MinTime)
            {
                trace.StartTime = DateTime.Now;
            }
        }

        public override void StopTrace(ITrace trace)
        {
            // The server stop runs on its own thread, which is handed to ProgressForm together
            // with the status text; DoStopThread receives the trace as its object argument.
            Thread thread = new Thread(DoStopThread);
            thread.Start(trace);

            ProgressForm progressForm = new ProgressForm("Stopping the trace...", thread);
            progressForm.ShowDialogWithDelay();

        }

        /// <summary>
        /// Thread body for StopTrace: stops the trace on the server, stamps EndTime, then calls
        /// OnStop; a traceObj that is not an ITrace makes the cast throw.
        /// </summary>
        private void DoStopThread(object traceObj)
        {
            ITrace trace = (ITrace)traceObj;

            _client.StopTrace(trace.ID);

            trace.EndTime = DateTime.Now;
            trace.OnStop();
        }


        public override void PauseTrace(ITrace trace)
        {
            _client.PauseTrace(trace.ID);
            trace.TraceState = TraceState.Paused;
        }

        public override TraceState GetTraceState(ITrace trace)
        {
            // Only SchemaObjects.Trace instances are refreshed from the server; any other ITrace
            // reports TraceState.None.
            SchemaObjects.Trace serverTrace = trace as SchemaObjects.Trace;
            if (serverTrace != null)
            {
                _client.UpdateTraceInformation(serverTrace);
                return serverTrace.TraceState;
            }
            return TraceState.None;
        }

        public override ITrace StartNewTrace(RecentConnection traceRepository, TraceStartOptions options)
        {
            AnalysisServicesTraceServer remoteServer = AnalysisServicesTraceServer.GetServiceTraceManager();

            if (remoteServer != null)
            {
                // When a recorder is returned, the trace is started inside it by server name, no
                // local trace is created or listed, and the caller gets null.
                remoteServer.StartTrace(_conn.ServerName, options);
                return null;
            }

            //CALCULATE SEQUENCE NUMBER.
            DateTime dt = DateTime.Now;
            // Unpadded timestamp suffix: hour 14, minute 5, second 9 end it with _hh14_mm5_ss9, so
            // two traces created in the same second get the same serial.
            String serial = dt.Year + "_mm" + dt.Month + "_dd" + dt.Day + "_hh" + dt.Hour + "_mm" + dt.Minute + "_ss" + dt.Second;

            ITrace trace = _client.CreateServerTrace(serial, traceRepository, options);

            trace.StartTime = DateTime.Now;
            Traces.Add(trace);

            return trace;
        }

        public override ITrace StartNewTrace(string tracePath, TraceStartOptions options)
        {
            //CALCULATE SEQUENCE NUMBER.
            DateTime dt = DateTime.Now;
            // Same unpadded timestamp serial as the repository overload.
            String serial = dt.Year + "_mm" + dt.Month + "_dd" + dt.Day + "_hh" + dt.Hour + "_mm" + dt.Minute + "_ss" + dt.Second;

            ITrace trace = _client.CreateServerTrace(serial, tracePath, options);

            trace.StartTime = DateTime.Now;
            Traces.Add(trace);

            return trace;
        }

        public override void DeleteTrace(ITrace trace)
        {
            base.DeleteTrace(trace);
            // After the base class has run, only schema traces not already marked Deleted are
            // deleted on the server.
            if (trace is SchemaObjects.Trace)
            {
                if (trace.TraceState != TraceState.Deleted)
                {
                    _client.DeleteTrace(trace.ID);
                }
            }
        }

        public override void DeleteTrace(string traceName)
        {
            base.DeleteTrace(traceName);

            List<ITrace> tracesList = _client.GetServerTraces();

            // Names are compared case-insensitively and only the first matching server trace is
            // deleted.
            for (int i = 0; i < tracesList.Count; i++)
            {
                if (String.Compare(tracesList[i].Name, traceName, true) == 0)
                {
                    _client.DeleteTrace(tracesList[i].ID);
                    break;
                }
            }
        }

        public override void DetachTrace(ITrace trace)
        {
            base.DetachTrace(trace);

            // Detaching also deletes the trace on the server once the base class has run.
            _client.DeleteTrace(trace.ID);


        }
    }
}
