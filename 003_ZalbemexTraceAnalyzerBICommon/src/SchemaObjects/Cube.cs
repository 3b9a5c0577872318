/*
 * Schema object for a cube, holding only its name and ID.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public class Cube : NamedObject
    {
        public Cube(String name, String id)
            : base(name, id)
        {

        }
    }
}
