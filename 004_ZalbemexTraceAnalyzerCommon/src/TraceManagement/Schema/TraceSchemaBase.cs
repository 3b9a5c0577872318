using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Defines base behavior for trace schema
    /// </summary>
    public abstract class TraceSchemaBase : ITraceSchema
    {
        #region Fields
        TraceColumnDefCollection _columns = new TraceColumnDefCollection();
        /// <summary>
        /// Keys and values are object, so lookups use the boxed key's Equals. A boxed int 12 does
        /// not match a boxed long 12, so callers must use the same key type the schema stored.
        /// </summary>
        Dictionary<Object, Object> _eventClasses = new Dictionary<object, object>();
        #endregion


        #region Constructors
        protected TraceSchemaBase()
        {
        }
        #endregion


        #region Properties

        #region SQL TEXT column definition (abstract)
        public abstract ITraceColumnDef SqlTextColumn
        {
            get;
        }
        #endregion

        #region PrimaryKey column definition (abstract)
        public abstract ITraceColumnDef PrimaryKeyColumn
        {
            get;
        }
        #endregion

        #region Binary data column definition (abstract)
        public abstract ITraceColumnDef BinaryDataColumn
        {
            get;
        }

        #endregion
        #endregion

        #region Columns
        /// <summary>
        /// List of column definitions for this trace schema
        /// </summary>
        public TraceColumnDefCollection Columns
        {
            // Returns the live collection rather than a copy, so changes made by a caller affect
            // every user of this schema.
            get
            {
                return _columns;
            }
        }
        #endregion

        #region EventClassNames (dictionary mapping ID to name)
        /// <summary>
        /// Mapping of event class IDs to event class Names.
        /// </summary>
        public Dictionary<object, object> EventClassNames
        {
            get
            {
                // This is the same dictionary instance on every call, so entries added by one
                // caller are visible to all.
                return _eventClasses;
            }
        }
        #endregion

        #region ProviderName (abstract)
        /// <summary>
        /// Name used for specifying an OLE DB provider (like "SQLOLEDB")
        /// </summary>
        public abstract string ProviderName
        {
            get;
        }

        #endregion

        #region GetEventCategory
        /// <summary>
        /// Gets the category associated with a trace event name
        /// </summary>
        /// <param name="eventName">Name of trace event</param>
        /// <returns>Category name of trace event, or "unknown" if not found</returns>
        public abstract string GetEventCategory(string eventName);
        #endregion

        #region BinaryDataHeader
        /// <summary>
        /// Binary data header (this is specific to the type of lock)
        /// </summary>
        public abstract string BinaryDataHeader
        {
            get;
        }
        #endregion

        #region FrequentlyUsedColumns
        /// <summary>
        /// Gets a list of columns that ar frequently used for display purposes, in order that
        /// they appear in throughout the application.
        /// </summary>
        public abstract List<string> FrequentlyUsedColumns
        {
            get;
        }
        #endregion

        #region EventCategories
        /// <summary>
        /// Gets a dictionary that maps an event category to all trace events in that category
        /// </summary>
        public abstract Dictionary<string, List<string>> EventCategories
        {
            get;
        }
        #endregion

        #region EventColumns
        /// <summary>
        /// Gets a dictionary of columns that can possibly be populated by a given event name.
        /// </summary>
        public abstract Dictionary<string, List<string>> EventColumns
        {
            get;
        }
        #endregion
    }
}
