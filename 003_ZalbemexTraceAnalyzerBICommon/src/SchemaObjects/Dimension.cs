/*
 * Schema object for a dimension, holding only its name and ID.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public class Dimension : NamedObject
    {
        public Dimension(String name, String id)
            : base(name, id)
        {

        }
    }
}
