/*
 * Lists the five column data types used for tracer data.
 */
using System;

namespace Zalbemex.DbTools.Plugins.Tracer.Data {
    internal enum ColumnDataType {
        String,
        Int,
        BigInt,
        DateTime,
        Binary
    }   // Enum ColumnDataType
} // Namespace Data
