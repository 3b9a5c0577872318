/*
 * Base for the schema objects: keeps a name and an ID set once by the constructor and exposes both
 * read-only.
 */
using System;

namespace Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects
{
    public class NamedObject
    {
        private String _name = String.Empty;
        private String _id = String.Empty;

        public NamedObject(String name, String id)
        {
            _name = name;
            _id = id;
        }

        public String Name
        {
            get { return _name; }
        }

        public String ID
        {
            get { return _id; }
        }
    }
}
