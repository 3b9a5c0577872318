/*
 * Declares a three-value enum of discoverable object kinds and a class of read-only integer codes
 * named after schema object kinds.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public enum DiscoverObjectType
    {
        Cube,
        Dimension,
        ServerProperties
    }

    public class ObjectTypeValues
    {
        public static readonly int Cube = 100010;
        public static readonly int Dimension = 100006;
        public static readonly int Attribute = 100007;
        public static readonly int Hierarchy = 100008;
        public static readonly int MeasureGroup = 100016;
        public static readonly int Partition = 100021;
    }
}
