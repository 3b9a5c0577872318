/*
 * Describes one trace column for display and storage: CLR data and display types, kind, filter and
 * sort permissions, header, width, SQL type, and lookup tables, with GetValueByLookup mapping a
 * display value back to its stored key.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public interface ITraceColumnDef
    {
        Type DataType {get;}
        Type DisplayType { get;}
	    string Name { get;}
        TraceColumn ColumnID {get;}
        Dictionary<object, object> LookupList { get;}
        ColumnKind ColumnKind { get;}
        bool AllowFilter {get;}
        bool AllowSort {get;}
        string HeaderText { get;}
        int DefaultWidth { get;}
        string SqlTypeName { get;}
        bool IsIdentity {get;}
        object SqlType {get;}
        object GetValueByLookup(object lookupValue);
        string TooltipText { get;set;}
        int ColumnCode { get; set; }
        Dictionary<object, Dictionary<object, object>> LookupDictionary { get; }
     }
}
