/*
 * Schema object for a database, adding cube and dimension lists to its name and ID; both lists
 * start empty and are returned directly, so callers fill them in place.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public class Database : NamedObject
    {
        private List<Cube> _cubes = new List<Cube>();
        private List<Dimension> _dimensions = new List<Dimension>();

        public Database(String name, String id) : base(name, id)
        {
        }

        public List<Cube> Cubes
        {
            get { return _cubes; }
        }

        public List<Dimension> Dimensions
        {
            get { return _dimensions; }
        }

    }
}
