/*
 * Carries a trace event as a string-keyed dictionary for TraceEventHandler; the dictionary
 * constructor keeps the caller's instance, so changes on either side are seen by both, while the
 * parameterless constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    public delegate void TraceEventHandler(Object sender, TraceEventArgs e);

    public class TraceEventArgs
    {
        Dictionary<string, object> _eventData;

        public TraceEventArgs(Dictionary<string, object> eventData)
        {
            _eventData = eventData;
        }

        public TraceEventArgs()
        {
            _eventData = new Dictionary<string, object>();
        }


        public Dictionary<string, object> Data
        {
            get
            {
                return _eventData; 
            }
        }
    }
}
