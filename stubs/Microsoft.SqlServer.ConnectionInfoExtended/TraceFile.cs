// Stand-in for Microsoft.SqlServer.Management.Trace.TraceFile from Microsoft.SqlServer.ConnectionInfoExtended,
// whose real reader is Windows-only native code. This one reads Profiler's XML trace file format
// (<TraceData><Events><Event name=".."><Column name="..">value</Column>...) with the members the
// trace reader calls: one field per column name met in the file, EventClass given as the event's name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Microsoft.SqlServer.Management.Trace
{
    public class TraceFile
    {
        private List<string> _names = new List<string>();
        private List<Dictionary<string, string>> _rows = new List<Dictionary<string, string>>();
        private int _current = -1;
        private bool _closed = true;

        public void InitializeAsReader(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);
            _names.Add("EventClass");
            foreach (XmlNode node in doc.GetElementsByTagName("Event"))
            {
                XmlElement ev = (XmlElement)node;
                Dictionary<string, string> row = new Dictionary<string, string>();
                row["EventClass"] = ev.GetAttribute("name");
                foreach (XmlNode child in ev.ChildNodes)
                {
                    XmlElement column = child as XmlElement;
                    if (column == null || column.LocalName != "Column")
                        continue;
                    string name = column.GetAttribute("name");
                    if (!_names.Contains(name))
                        _names.Add(name);
                    row[name] = column.InnerText;
                }
                _rows.Add(row);
            }
            _closed = false;
        }

        public bool Read()
        {
            if (_closed || _current + 1 >= _rows.Count)
                return false;
            _current++;
            return true;
        }

        public object GetValue(int index)
        {
            string value;
            return _rows[_current].TryGetValue(_names[index], out value) ? value : null;
        }

        public int FieldCount
        {
            get { return _names.Count; }
        }

        public int GetOrdinal(string name)
        {
            return _names.IndexOf(name);
        }

        public string GetName(int index)
        {
            return _names[index];
        }

        /// <summary>
        /// Every column is reported as a string, unlike the real reader, which gives columns their
        /// own types such as integers and dates.
        /// </summary>
        public Type GetFieldType(int index)
        {
            return typeof(string);
        }

        public DataTable GetSchemaTable()
        {
            DataTable table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("DataType", typeof(Type));
            foreach (string name in _names)
                table.Rows.Add(name, typeof(string));
            return table;
        }

        public void Close()
        {
            _closed = true;
        }

        public bool IsClosed
        {
            get { return _closed; }
        }
    }
}
