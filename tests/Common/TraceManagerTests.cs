/*
 * Tests the trace list kept by TraceManagerBase, through a subclass whose server-side traces come
 * from a plain list, so no server is needed. One test saves the list to a per-server XML file in a
 * fresh folder and reloads it. The others work on the in-memory Traces list: picking detached
 * traces by start date and deleting them by name. Stopped builds each trace with a one-hour run
 * and a .trc log file named after the trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;

namespace BackEnd.Tests.Common
{
    public class TraceManagerTests
    {
        /// <summary>
        /// GetServerSideTraces returns a copy of OnServer, so callers that change the result leave
        /// OnServer as it was.
        /// </summary>
        class ServerTraces : TraceManagerBase
        {
            public List<ITrace> OnServer = new List<ITrace>();
            public ServerTraces(RecentConnection conn, string path) : base(conn, path) { }
            public override List<ITrace> GetServerSideTraces() { return new List<ITrace>(OnServer); }
        }

        /// <summary>
        /// Builds a detached trace whose id is the name plus -id and which ends one hour after it
        /// starts, so the reload check can compare exact times.
        /// </summary>
        static DetachedTrace Stopped(string name, DateTime start)
        {
            DetachedTrace t = new DetachedTrace(name, name + "-id");
            t.StartTime = start;
            t.EndTime = start.AddHours(1);
            t.LogFileName = name + ".trc";
            return t;
        }

        [Fact]
        public void TraceListIsSavedAndLoadedPerServer()
        {
            // A fresh folder for each run means no file from an earlier run gets loaded.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            RecentConnection conn = new RecentConnection();
            conn.ServerName = "srv1";

            ServerTraces manager = new ServerTraces(conn, dir);
            // Loading from the still-empty folder must succeed before the first save.
            manager.Load();
            manager.Traces.Add(Stopped("Morning", new DateTime(2008, 5, 14, 8, 0, 0)));
            manager.Traces.Add(Stopped("Evening", new DateTime(2008, 5, 14, 20, 0, 0)));
            manager.Save();
            // The list is saved to a file named after the server followed by _Traces.xml.
            Assert.True(File.Exists(Path.Combine(dir, "srv1_Traces.xml")));

            ServerTraces reloaded = new ServerTraces(conn, dir);
            reloaded.Load();
            Assert.Equal(2, reloaded.Traces.Count);
            Assert.Equal("Morning.trc", reloaded.Traces[0].LogFileName);
            // The end time survives the round trip: the 8:00 start plus one hour gives 9:00.
            Assert.Equal(new DateTime(2008, 5, 14, 9, 0, 0), reloaded.Traces[0].EndTime);
            // Reloaded traces point at the manager's own connection object, not at a copy.
            Assert.Same(conn, reloaded.Traces[0].ServerConnection);

            // another server's manager reads nothing from this file
            RecentConnection other = new RecentConnection();
            other.ServerName = "srv2";
            ServerTraces otherManager = new ServerTraces(other, dir);
            otherManager.Load();
            // Files are keyed by server name, so srv2 finds nothing in srv1's file.
            Assert.Empty(otherManager.Traces);

            // a named instance's list sits in the same folder
            other.ServerName = "srv1\\SQL2008";
            otherManager.Traces.Add(Stopped("Named", DateTime.Now));
            otherManager.Save();
            Assert.True(File.Exists(Path.Combine(dir, "srv1_SQL2008_Traces.xml")));
            otherManager = new ServerTraces(other, dir);
            otherManager.Load();
            Assert.Equal("Named", otherManager.Traces[0].Name);
        }

        [Fact]
        public void StartDateWindowKeepsDetachedTracesNewestFirst()
        {
            ServerTraces manager = new ServerTraces(new RecentConnection(), Path.GetTempPath());
            manager.Traces.Add(Stopped("A", new DateTime(2008, 1, 1)));
            manager.Traces.Add(Stopped("B", new DateTime(2008, 1, 10)));
            manager.Traces.Add(Stopped("C", new DateTime(2008, 2, 1)));

            // A, which starts on the window's first day, is included and C falls outside; results
            // come newest first, so B comes before A.
            List<ITrace> found = manager.GetTracesByStartDate(new DateTime(2008, 1, 1), new DateTime(2008, 1, 31));
            Assert.Equal(2, found.Count);
            Assert.Equal("B", found[0].Name);
            Assert.Equal("A", found[1].Name);
        }

        [Fact]
        public void DeleteByNameIgnoresCaseAndRemovesTheFirstMatch()
        {
            ServerTraces manager = new ServerTraces(new RecentConnection(), Path.GetTempPath());
            manager.Traces.Add(Stopped("Nightly", DateTime.Now));
            manager.Traces.Add(Stopped("nightly", DateTime.Now));
            Assert.True(manager.Exists("NIGHTLY"));

            // The name match ignores case, and only the first match, Nightly, is removed.
            manager.DeleteTrace("NIGHTLY");
            Assert.Single(manager.Traces);
            Assert.Equal("nightly", manager.Traces[0].Name);

            // The overload that takes a trace object removes that exact entry.
            manager.DeleteTrace(manager.Traces[0]);
            Assert.False(manager.Exists("nightly"));
        }
    }
}
