/*
 * A serializable bag of options for starting a trace: its name, a background-mode flag, and a map
 * from string keys to lists of strings in TraceEvents; a new instance has an empty name,
 * background mode off and an empty map.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    [Serializable()]
    public class TraceStartOptions
    {
        private Dictionary<string, List<string>> _traceEvents = new Dictionary<string, List<string>>();

        private string _traceName = string.Empty;
        private bool _backgroundMode = false;

        public Dictionary<string, List<string>> TraceEvents
        {
            get
            {
                return _traceEvents;
            }
            // Replaces the map reference rather than copying it, so the caller's dictionary is
            // shared and null is accepted.
            set
            {
                _traceEvents = value;
            }
        }

        public string TraceEventsAsString
        {
            set
            {
            }
            get
            {
                return "";
            }
        }


        public string TraceName
        {
            get
            {
                return _traceName;
            }
            set
            {
                _traceName = value;
            }
        }

        public bool BackgroundMode
        {
            get 
            {
                return _backgroundMode; 
            }
            set
            {
                _backgroundMode = value;
            }
        }
    }
}
