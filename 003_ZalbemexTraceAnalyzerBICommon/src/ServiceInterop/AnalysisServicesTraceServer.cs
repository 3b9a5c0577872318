/*
 * Lets a trace be recorded inside a separate AppDomain that serves this class over .NET Remoting
 * TCP. GetServiceTraceManager gets a proxy to a singleton on localhost, starts the recorder domain
 * when the first probe fails, and polls until GetDomainName returns a name containing the recorder
 * marker or three seconds pass. StartTrace, called through that proxy, builds an
 * AnalysisServicesTraceManager inside the serving domain and uses its file-path overload, which
 * never calls back into this service.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.BI.Common.ServiceInterop
{
    public class AnalysisServicesTraceServer : MarshalByRefObject
    {
        static string _remoteAppDomainName = "Recorder";
        bool _serverSide;
        static ITraceSchema _schema = new SqlAnalysisServicesTraceSchema();

        #region Initialization
        public void Initialize()
        {
            // Recomputed on every call; true only in a domain whose friendly name contains
            // Recorder, such as BITraceRecorder, so StartTrace does nothing in any other domain.
            _serverSide = AppDomain.CurrentDomain.FriendlyName.Contains(_remoteAppDomainName);
        }

        public string GetDomainName()
        {
           return AppDomain.CurrentDomain.FriendlyName;
        }

        #endregion

        #region Trace Interface

        public void StartTrace(string olapServer, TraceStartOptions options)
        {
            Initialize();

            if (_serverSide)
            {
                RecentConnection conn = new RecentConnection();
                conn.ServerName = olapServer;
                conn.ServerType = ServerType.AnalysisServices;
                conn.AuthenticationMode = AuthenticationMode.NTAuthentication;
                AnalysisServicesTraceManager mgr = new AnalysisServicesTraceManager(conn, @"e:\", _schema);
                mgr.StartNewTrace(@"e:\ttt.trc", options);
            }
        }
        #endregion

        /// <summary>
        /// Starts the recorder in its own app domain, serving this class over TCP on the port.
        /// </summary>
        static public void StartRecorderService(int port)
        {
            // The new domain copies this domain's setup; the port travels as domain data because
            // the callback takes no arguments.
            AppDomain recorder = AppDomain.CreateDomain("BITraceRecorder", null, AppDomain.CurrentDomain.SetupInformation);
            recorder.SetData("port", port);
            // ServeRecorder runs inside the new domain, and the channel and service it registers
            // stay there after it returns.
            recorder.DoCallBack(new CrossAppDomainDelegate(ServeRecorder));
        }

        static void ServeRecorder()
        {
            // The unboxing cast needs the port stored as an int under the key port.
            ChannelServices.RegisterChannel(new TcpChannel((int)AppDomain.CurrentDomain.GetData("port")), false);
            // Singleton mode: every client of this URI shares one server-side instance.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(AnalysisServicesTraceServer), "BITraceService.rem", WellKnownObjectMode.Singleton);
        }

        static public AnalysisServicesTraceServer GetServiceTraceManager()
        {
            // default to using the default port
            string serviceUrl = "tcp://localhost:{0}/BITraceService.rem";
            int port = 1978;
            int timeoutMS = 3000;

            serviceUrl = string.Format(serviceUrl, port);

            // GetObject only builds a proxy; the server is first contacted by GetDomainName below,
            // and any failure there counts as not listening.
            object proxy = Activator.GetObject(typeof(AnalysisServicesTraceServer), serviceUrl);


            AnalysisServicesTraceServer recorder = proxy as AnalysisServicesTraceServer;

            bool listening = false;

            try
            {
                if (recorder.GetDomainName().Contains(_remoteAppDomainName))
                {
                    listening = true;
                }
            }
            catch 
            {
            }
            

            if (!listening)
            {
                StartRecorderService(port);
            }

            DateTime start = DateTime.Now;
            
            // With a 300 ms sleep and a 3000 ms limit, about ten probes run before the exception;
            // elapsed time is checked only after a failed probe.
            while (!listening)
            {
                Thread.Sleep(300);

                Activator.GetObject(typeof(AnalysisServicesTraceServer), serviceUrl);
                recorder = proxy as AnalysisServicesTraceServer;

                try
                {
                    listening = recorder.GetDomainName().Contains(_remoteAppDomainName);
                }
                catch { }

                if (listening)
                    break;

                DateTime now = DateTime.Now;

                TimeSpan dif = new TimeSpan(now.Ticks - start.Ticks);

                if (dif.TotalMilliseconds > timeoutMS)
                {
                    throw new Exception("Timeout reached while trying to access trace recorder service. Make sure that BITraceRecorderService is running.");
                }
            }

            return recorder;
        }

    }
}
