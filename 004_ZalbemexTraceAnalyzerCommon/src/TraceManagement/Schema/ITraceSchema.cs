#region

using System;
using System.Collections.Generic;

#endregion

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Describes the interface for a trace schema
    /// </summary>
    public interface ITraceSchema
    {
        /// <summary>
        /// Gets the SQL text column (may not be supported by all platforms).
        /// </summary>
        ITraceColumnDef SqlTextColumn { get; }

        /// <summary>
        /// Gets the primary key column.
        /// </summary>
        ITraceColumnDef PrimaryKeyColumn { get; }

        /// <summary>
        /// Gets the binary data column.
        /// </summary>
        ITraceColumnDef BinaryDataColumn { get; }

        /// <summary>
        /// Gets a dictionary of event class names (number, name).
        /// </summary>
        Dictionary<Object, Object> EventClassNames { get; }

        /// <summary>
        /// Gets the trace columns.
        /// </summary>
        TraceColumnDefCollection Columns { get; }

        /// <summary>
        /// Gets the name of the data provider.
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// Gets the header name of the binary data column (SQL may convert binary data into human readable form and store it in "binary data").
        /// </summary>
        string BinaryDataHeader { get; }

        /// <summary>
        /// Gets a list of the most important and most commonly used columns.
        /// </summary>
        List<string> FrequentlyUsedColumns { get; }

        /// <summary>
        /// Gets the event categories.
        /// </summary>
        Dictionary<string, List<string>> EventCategories { get; }

        /// <summary>
        /// Gets the event columns.
        /// </summary>
        Dictionary<string, List<string>> EventColumns { get; }

        /// <summary>
        /// Obtains the category under which the given event falls.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <returns>Name of the category for the event, not null</returns>
        string GetEventCategory(string eventName);
    }
}
