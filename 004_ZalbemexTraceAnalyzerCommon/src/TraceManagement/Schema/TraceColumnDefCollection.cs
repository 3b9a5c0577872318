/*
 * A list of column definitions with two lookup indexers, by name and by TraceColumn id, each a
 * linear scan returning the first match or null.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public class TraceColumnDefCollection : List<ITraceColumnDef>
    {
        /// <summary>
        /// The name match ignores case and returns the first match or null.
        /// </summary>
        public ITraceColumnDef this[string name]
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    ITraceColumnDef def = this[i];
                    if (string.Compare(def.Name, name, true) == 0)
                        return def;
                }

                return null;
            }
        }

        /// <summary>
        /// Definitions built from a name outside TraceColumn share the enum's default ColumnID, so
        /// looking up that value returns the first of them.
        /// </summary>
        public ITraceColumnDef this[TraceColumn column]
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    ITraceColumnDef def = this[i];
                    if (def.ColumnID.Equals(column))
                        return def;
                }

                return null;
            }
        }
    }
}
