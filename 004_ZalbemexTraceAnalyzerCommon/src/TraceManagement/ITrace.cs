/*
 * Contracts between trace sources and the analyzer: ITrace exposes a trace's identity,
 * connections, bound data adapter and table, timing, schema, row counts and events, while
 * ITraceManager lists, starts, stops, pauses and deletes traces and persists them through Save and
 * Load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using Zalbemex.DbTools.Common;


namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    #region ITrace
    public interface ITrace
    {
        string ID {get;}
        string Name { get;}
        string LogFileName { get;}

        RecentConnection TraceTableConnection {get;set;}
        RecentConnection ServerConnection { get; set; }

        event TraceEventHandler TraceEvent;
        event TraceEventHandler FormatEvent;

        void OnTraceEvent(Object sender, Object e);

        IDataAdapter DataAdapter {get;set;}
        DataTable DataTable {get;set;}


        TraceState TraceState {get;set;}
        DateTime StartTime {get;set;}
        DateTime EndTime {get;set;}
        TimeSpan Duration { get; }
        ITraceSchema Schema { get; set; }
        int RowCount { get; set; }
        int CachedRowCount { get;}
        void OnStop();
    }
    #endregion

    #region ITraceManager
    public interface ITraceManager
    {
        List<ITrace> GetServerSideTraces();
        void StartTrace(ITrace trace);
        void StopTrace(ITrace trace);
        void PauseTrace(ITrace trace);
        TraceState GetTraceState(ITrace trace);
        ITrace StartNewTrace(RecentConnection traceRepository, TraceStartOptions options);
        ITrace StartNewTrace(string tracePath, TraceStartOptions options);

        void DeleteTrace(ITrace trace);
        void DeleteTrace(string traceName);
        void DetachTrace(ITrace trace);

        List<ITrace> Traces {get;}

        List<ITrace>GetTracesByStartDate(DateTime startTime, DateTime endTime);
        void Save();
        void Load();
        bool Exists(string traceName);
    }
    #endregion

    #region enums

    /// <summary>
    /// Declared as flags, yet TraceManagerBase.SaveRecordedTracesList tests the state with ==, so
    /// only a state of exactly Stopped is saved.
    /// </summary>
    [Flags]
    public enum TraceState
    {
        None = 0x0,
        Created = 0x01,
        Running = 0x02,
        Paused = 0x04,
        Stopped = 0x08,
        Deleted = 0x10,
        Unknown = 0x20
    }

    #endregion
}
