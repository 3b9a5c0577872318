/*
 * Holds a fixed, process-wide list of trace event definitions and lets callers read the whole list
 * or look one entry up by id. A static constructor fills one shared list once, in the order
 * written, before either public member is first used. Events hands out that same list, and
 * GetEventById scans it. Entries run from batch and RPC events, through stored procedure cache,
 * statement and showplan events, to lock events.
 */
using System.Collections.Generic;

namespace Zalbemex.DbTools.Plugins.Tracer.Data
{
    class TraceEvents
    {
        /// <summary>
        /// Every caller shares this one list; only the static constructor creates and fills it.
        /// </summary>
        static List<TraceEvent> _events;

        /// <summary>
        /// The runtime runs this once, before the class is first used, so all 30 entries exist
        /// before any lookup; the Add order sets the order of Events and which entry a lookup
        /// reaches first.
        /// </summary>
        static TraceEvents()
        {
            _events = new List<TraceEvent>();

            #region Add events

            // Each entry gets a display name, a numeric value, a flag and a set of numbers; how
            // these are used is decided inside TraceEvent.
            _events.Add(new TraceEvent("SQL:BatchStarting", 13, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SQL:BatchCompleted", 12, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 31, 48 }));
            _events.Add(new TraceEvent("SQL:StmtStarting", 40, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SQL:StmtCompleted", 41, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 48 }));
            _events.Add(new TraceEvent("RPC Output Parameter", 100, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("RPC:Starting", 11, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("RPC:Completed", 10, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 31, 48 }));

            _events.Add(new TraceEvent("SP:CacheHit", 38, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:CacheMiss", 34, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:CacheInsert", 35, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:CacheRemove", 36, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:Recompile", 37, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:StmtStarting", 44, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("SP:StmtCompleted", 45, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 48 }));
            _events.Add(new TraceEvent("Showplan All", 97, false, new int[] { 3, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan All for Query Compile", 169, true, new int[] { 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan Statistics Profile", 98, false, new int[] { 3, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan Text", 96, false, new int[] { 3, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan Text (Unencoded)", 68, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan XML", 122, true, new int[] { 1, 3, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan XML For Query Compile", 168, true, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Showplan XML Statistics Profile", 146, true, new int[] { 1, 3, 8, 9, 10, 11, 12, 14 }));

            _events.Add(new TraceEvent("Lock:Acquired", 24, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15 }));
            _events.Add(new TraceEvent("Lock:Cancel", 26, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15 }));
            _events.Add(new TraceEvent("Lock:Deadlock", 25, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15 }));
            _events.Add(new TraceEvent("Lock:Deadlock Chain", 59, false, new int[] { 1, 3, 12, 14 }));
            _events.Add(new TraceEvent("Lock:Escalation",60,false,new int[] { 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Lock:Released", 23, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 14 }));
            _events.Add(new TraceEvent("Lock:Timeout", 27, false, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15 }));
            _events.Add(new TraceEvent("Lock:Timeout (timeout > 0)", 189, true, new int[] { 1, 3, 6, 8, 9, 10, 11, 12, 13, 14, 15 }));
            #endregion
        }

        /// <summary>
        /// Scans the list in insertion order and returns the first entry whose Id matches, so if
        /// two entries shared an Id the earlier one would win. An id that no entry has, such as
        /// 999, gets null, so callers must check for null.
        /// </summary>
        public static TraceEvent GetEventById(int id)
        {
            foreach (TraceEvent e in _events)
            {
                if (e.Id == id)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, so anything a caller adds or removes
        /// shows up in every later Events read and GetEventById call.
        /// </summary>
        public static List<TraceEvent> Events { get { return _events; } }
    }    
}
