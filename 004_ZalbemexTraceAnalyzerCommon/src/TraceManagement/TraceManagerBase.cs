/*
 * Load replaces the trace list with GetServerSideTraces and then appends detached traces read from
 * the per-server XML file, and Save rewrites that file from the traces whose state is exactly
 * Stopped. Because GetServerSideTraces throws in this class, Load works only in a subclass that
 * overrides it, and the other server operations likewise throw until overridden. Delete, Exists
 * and the date query act on the in-memory list alone, so deletions reach the file only through a
 * later Save.
 */
using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    /// <summary>
    /// Base manager: it holds the trace list for one connection and keeps stopped traces in
    /// "&lt;ServerName&gt;_Traces.xml" under _path, the '\' of a named instance written as '_'. The
    /// server-facing operations throw until a subclass overrides them.
    /// </summary>
    public class TraceManagerBase : ITraceManager
    {
        private RecentConnection _conn;
        private List<ITrace> _traces = new List<ITrace>();
        private string _path;

        /// <summary>
        /// Public static fields for List.Sort; name order ignores case, and the descending order
        /// negates the ascending start-time comparison.
        /// </summary>
        public static Comparison<ITrace> TraceNameComparison = delegate(ITrace t1, ITrace t2) { return string.Compare(t1.Name, t2.Name, true); };
        public static Comparison<ITrace> TraceStartTimeComparison = delegate (ITrace t1, ITrace t2) { return DateTime.Compare(t1.StartTime, t2.StartTime); };
        public static Comparison<ITrace> TraceStartTimeComparisonDesc = delegate(ITrace t1, ITrace t2) { return -1 * DateTime.Compare(t1.StartTime, t2.StartTime); };
    

        public TraceManagerBase (RecentConnection conn, string path)
        {
            _conn =  conn;
            _path = path;
        }

        private void MergePreviousTraces()
        {
            // Merge trace info from the trace repository
            string traceListsFile = System.IO.Path.Combine(_path, _conn.ServerName.Replace('\\', '_') + "_Traces.xml");
            if (!System.IO.File.Exists(traceListsFile))
                return;

            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            // DTDs are ignored and external references are not resolved while the file is read.
            settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            settings.XmlResolver = null;
            System.Xml.XPath.XPathDocument doc;
            using (System.Xml.XmlReader fileReader = System.Xml.XmlReader.Create(traceListsFile, settings))
            {
                doc = new System.Xml.XPath.XPathDocument(fileReader);
            }
            System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();
            // Visits every Server element in document order, although SaveRecordedTracesList
            // writes only one.
            while (nav.MoveToFollowing("Server", ""))
            {
                string svr = nav.GetAttribute("Name", "");
                if (svr == _conn.ServerName)
                {
                    // The subtree reader is bounded by this Server element, so ReadToFollowing
                    // cannot pick up Trace elements of a later server.
                    System.Xml.XmlReader reader = nav.ReadSubtree();                   
                    while (reader.ReadToFollowing("Trace"))
                    {
                        string id = reader.GetAttribute("ID");
                        string name = reader.GetAttribute("Name");
                        string startTimeStr = reader.GetAttribute("StartTime");
                        string endTimeStr = reader.GetAttribute("EndTime");
                        string logFileName = reader.GetAttribute("LogFileName");

                        // A trace whose dates fail to parse throws, is caught and is skipped
                        // alone; missing or empty dates leave StartTime or EndTime unset.
                        try
                        {
                            DetachedTrace tr = new DetachedTrace(name, id);
                            // Parsed with the invariant culture, matching how
                            // SaveRecordedTracesList formats them.
                            if (!string.IsNullOrEmpty(startTimeStr))
                                tr.StartTime = DateTime.Parse(startTimeStr, System.Globalization.CultureInfo.InvariantCulture);
                            if (!string.IsNullOrEmpty(endTimeStr))
                                tr.EndTime = DateTime.Parse(endTimeStr, System.Globalization.CultureInfo.InvariantCulture);

                            tr.LogFileName = logFileName;
                            tr.ServerConnection = _conn;
                            _traces.Add(tr);
                        }
                        catch
                        { 
                        }
                    }
                    reader.Close();
                }
            }
        }

        internal void SaveRecordedTracesList()
        {
            string traceListsFile = System.IO.Path.Combine(_path, _conn.ServerName.Replace('\\', '_') + "_Traces.xml");
            // The file is deleted and rebuilt from scratch, so entries for traces no longer in
            // _traces, or no longer Stopped, disappear.
            if (System.IO.File.Exists(traceListsFile))
                System.IO.File.Delete(traceListsFile);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement tracesNode = doc.CreateElement("Traces");
            doc.AppendChild(tracesNode);

            System.Xml.XmlElement svrNode = doc.CreateElement("Server");
            tracesNode.AppendChild(svrNode);

            System.Xml.XmlAttribute svrAttr = doc.CreateAttribute("Name");
            svrNode.Attributes.Append(svrAttr);
            svrAttr.InnerText = _conn.ServerName;

            for (int i = 0; i < _traces.Count; i++)
            {
                // Equality, not a flag test: only a state of exactly Stopped is written, and an
                // empty list still yields a Server element with no Trace children.
                if (_traces[i].TraceState == TraceState.Stopped)
                {
                    System.Xml.XmlElement traceNode = doc.CreateElement("Trace");
                    svrNode.AppendChild(traceNode);

                    System.Xml.XmlAttribute name = doc.CreateAttribute("ID");
                    traceNode.Attributes.Append(name);
                    name.InnerText = _traces[i].ID;

                    name = doc.CreateAttribute("Name");
                    traceNode.Attributes.Append(name);
                    name.InnerText = _traces[i].Name;

                    System.Xml.XmlAttribute state = doc.CreateAttribute("State");
                    traceNode.Attributes.Append(state);
                    state.InnerText = "Stopped";

                    System.Xml.XmlAttribute start = doc.CreateAttribute("StartTime");
                    traceNode.Attributes.Append(start);
                    // Invariant ToString writes whole seconds only, so a start time with 250 ms
                    // reads back through MergePreviousTraces without them, and its DateTimeKind is
                    // not kept.
                    start.InnerText = _traces[i].StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    System.Xml.XmlAttribute finish = doc.CreateAttribute("EndTime");
                    traceNode.Attributes.Append(finish);
                    finish.InnerText = _traces[i].EndTime.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    System.Xml.XmlAttribute logFile = doc.CreateAttribute("LogFileName");
                    traceNode.Attributes.Append(logFile);
                    logFile.InnerText = _traces[i].LogFileName;
                }
            }

            doc.Save(traceListsFile);
        }

        #region ITraceManager Members

        public void Save()
        {
            SaveRecordedTracesList();
        }


        public void Load()
        {
            // Load discards the current list, so calling it twice does not duplicate entries; the
            // server call runs first and, in this class, throws before the file is read.
            _traces = GetServerSideTraces();
            MergePreviousTraces();
        }

        /// <summary>
        /// Throws a plain Exception, not NotImplementedException, so handlers for the latter do not
        /// catch it.
        /// </summary>
        public virtual List<ITrace> GetServerSideTraces()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void StartTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void StopTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void PauseTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual TraceState GetTraceState(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual ITrace StartNewTrace(RecentConnection traceRepository, TraceStartOptions options)
        {

            throw new Exception("The method or operation is not implemented.");
        }


        public virtual ITrace StartNewTrace(string tracePath, TraceStartOptions options)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void DeleteTrace(ITrace trace)
        {
            // Removes only the first trace with the same ID, compared ordinally; nothing is
            // written to disk.
            for (int i = 0; i < this.Traces.Count; i++)
                if (Traces[i].ID == trace.ID)
                {
                    Traces.RemoveAt(i);
                    break;
                }

        }

        public virtual void DeleteTrace(string traceName)
        {
            // The name match ignores case and removes only the first match.
            for (int i = 0; i < this.Traces.Count; i++)
                if (string.Compare(Traces[i].Name, traceName, true) == 0)
                {
                    Traces.RemoveAt(i);
                    break;
                }
        }

        public virtual void DetachTrace(ITrace trace)
        {
            // Detaching is stopping here, so it throws until StopTrace is overridden.
            this.StopTrace(trace);
        }

        public virtual List <ITrace> Traces
        {
            get { return _traces; }
        }


        public virtual List<ITrace> GetTracesByStartDate(DateTime startTime, DateTime endTime)
        {
            List<ITrace> allTraces = new List<ITrace>();

            // Computed once: a trace that is not detached is taken when the current local time
            // lies strictly inside the range, whatever its own start time.
            bool nowInRange = (DateTime.Now > startTime && DateTime.Now < endTime);
            for (int i = 0; i < _traces.Count; i++)
            {
                ITrace trace = _traces[i];
                if (trace is DetachedTrace)
                {
                    // Detached traces match on start time with inclusive bounds, so a range ending
                    // before now returns detached traces only.
                    if (trace.StartTime >= startTime && trace.StartTime <= endTime)
                    {
                        allTraces.Add(trace);
                    }
                }
                else if (nowInRange)
                {
                    allTraces.Add(trace);
                }
            }

            // Sorted with the newest start time first.
            allTraces.Sort(TraceManagerBase.TraceStartTimeComparisonDesc);
            return allTraces;
        }

        public virtual bool Exists(string traceName)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                // Case-insensitive name match, the same rule DeleteTrace(string) uses.
                if (string.Compare(Traces[i].Name, traceName, true) == 0)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
