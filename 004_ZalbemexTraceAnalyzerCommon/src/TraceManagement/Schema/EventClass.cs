/*
 * EventClass holds an immutable id, name and description; EventClassCollection builds instances
 * from raw values and finds one by id, and EventClassConsts names several event class ids.
 */
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public class EventClass : IEventClass
    {
        private int _id;
        private string _className = "";
        private string _description = "";

        public EventClass(int id, string className, string longDesc)
        {
            _id = id;
            _className = className;
            _description = longDesc;    
        }

        #region IEventClass Members

        public int EventID
        {
            get { return _id; }
        }

        public string EventClassName
        {
            get { return _className; }
        }

        public string Description
        {
            get { return _description; }
        }

        #endregion
    }

    public class EventClassCollection : System.Collections.CollectionBase
    {
        public void Add (int id, string caption, string description)
        {
            EventClass cls = new EventClass(id, caption, description);
            this.List.Add(cls);
        }

        /// <summary>
        /// Linear scan returning the first match, so with duplicate ids added through Add the
        /// earliest wins; null means no match.
        /// </summary>
        public EventClass FindByID(int id)
        {
            for(int i = 0; i < base.List.Count; i++)
            {
                EventClass ec = List[i] as EventClass;
                if (ec.EventID == id)
                    return ec;
            }

            return null;
        }
    }

    /// <summary>
    /// The ids are static readonly fields rather than const, so they are read at run time and
    /// cannot serve as switch case labels.
    /// </summary>
    public class EventClassConsts
    {
        public static readonly int RPCCompleted = 10;
        public static readonly int RPCStarting = 11;
        public static readonly int SQLBatchCompleted = 12;
        public static readonly int SQLBatchStarting = 13;
        public static readonly int SQLStmtStarting = 40;
        public static readonly int SQLStmtCompleted = 41;
        public static readonly int SPStarting = 42;
        public static readonly int SPCompleted = 43;
        public static readonly int SPStmtStarting = 44;
        public static readonly int SPStmtCompleted = 45;

    }
}
