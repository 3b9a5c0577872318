/*
 * TraceColumnDef describes one trace column; its generic parameters fix the reported data and
 * display types and the type SqlType holds, at no per-instance cost. Name-based constructors link
 * the column to a TraceColumn member only when the name matches one, otherwise ColumnID keeps the
 * enum's default value. LookupList maps stored values to display values and GetValueByLookup
 * reverses it, first exactly and then by loose string matching.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Kinds combine bitwise, e.g. Measurement | Hidden is 0x06.
    /// </summary>
    [Flags]
    public enum ColumnKind
    {
        Unknown = 0x0,
        Dimention = 0x01,
        Measurement = 0x02,
        Hidden = 0x4,
        HiddenSystem = 0x8
    }

    public class TraceColumnDef<TDataType, TDisplayType, TNativeSqlType> : ITraceColumnDef
    {
        private TraceColumn _columnType;
        private ColumnKind _columnKind;
        private bool _identity;
        private TNativeSqlType _sqlType;
        private string _name = string.Empty;
        /// <summary>
        /// Keys are stored values and values their display text; GetValueByLookup searches the
        /// values and returns the key.
        /// </summary>
        private Dictionary<object, object> _lookupList = new Dictionary<object, object>();
        private bool _allowFilter = true;
        private bool _allowSort = true;
        private string _headerText = string.Empty;
        /// <summary>
        /// These initial values hold for every constructor that does not set them: width 100, SQL
        /// type name "[int]", filter and sort allowed, code -1.
        /// </summary>
        private int _defWidth = 100;
        private string _sqlTypeName = "[int]";
        private string _tooltip = string.Empty;
        private int _code = -1;
        private Dictionary<object, Dictionary<object, object>> _lookupDictionary = new Dictionary<object, Dictionary<object, object>>();
        private List<string> _validColumns = new List<string>();

        #region .ctors

        public TraceColumnDef(string name, ColumnKind kind, int defWidth)
        {
            _columnKind = kind;
            _name = name;

            _defWidth = defWidth;

            string[] names = Enum.GetNames(typeof(TraceColumn));
            // The names are checked in a local list, so the _validColumns field stays an empty list.
            List<string> validColumns = new List<string>(names);

            try
            {
                // IndexOf needs an exact, case-sensitive name, so Enum.Parse only sees a valid
                // member name and cannot throw here; a name differing only in case leaves ColumnID
                // at its default.
                if (validColumns.IndexOf(_name) > -1)
                    _columnType = (TraceColumn)Enum.Parse(typeof(TraceColumn), _name);
            }
            catch
            { }

        }
        
        public TraceColumnDef(string name, ColumnKind kind)
        {
            _columnKind = kind;
            _name = name;

            string[] names = Enum.GetNames(typeof(TraceColumn));
            List<string> validColumns = new List<string>(names);

            try
            {
                if (validColumns.IndexOf(_name) > -1)
                    _columnType = (TraceColumn)Enum.Parse(typeof(TraceColumn), _name);
            }
            catch
            { }
        }

        /// <summary>
        /// Takes the name from the enum member, leaving width 100 and kind Unknown.
        /// </summary>
        public TraceColumnDef(TraceColumn columnId)
        {
            _columnType = columnId;
            _name = _columnType.ToString();
        }
        #endregion

        public override string ToString()
        {
            return this.HeaderText;
        }

        #region properties

        public string HeaderText
        {
            get
            {
                // Falls back to Name when no header text is set; ToString returns this, so a
                // column shown through ToString displays the header.
                return (_headerText == null || _headerText.Length == 0) ? _name: _headerText;
            }
            set
            {
                _headerText = value;
            }
        }

        public bool AllowFilter
        {
            get
            {
                return _allowFilter;
            }
            set
            {
                _allowFilter = value;
            }
        }

        public bool AllowSort
        {
            get
            {
                return _allowSort;
            }
            set
            {
                _allowSort = value;
            }
        }


        public ColumnKind ColumnKind
        {
            get
            {
                return _columnKind;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Both types come from the generic arguments, not from data: TraceColumnDef&lt;long,
        /// string, int&gt; reports Int64 and String.
        /// </summary>
        public Type DataType
        {
            get
            {
                return typeof(TDataType);
            }
        }

        public Type DisplayType
        {
            get
            {
                return typeof(TDisplayType);
            }
        }

        public TraceColumn ColumnID
        {
            get
            {
                return _columnType;
            }
        }


        public Dictionary<object, object> LookupList
        {
            get
            {
                return _lookupList;
            }
        }

        /// <summary>
        /// Nested lookup tables for callers; GetValueByLookup does not consult them.
        /// </summary>
        public Dictionary<object, Dictionary<object, object>> LookupDictionary
        {
            get
            {
                return _lookupDictionary;
            }
        }

        public int DefaultWidth
        {
            get
            {
                return _defWidth;
            }
        }

        public bool IsIdentity
        {
            get
            {
                return _identity;
            }
            set
            {
                _identity = value;
            }
        }

        public string SqlTypeName
        {
            get
            {
                return _sqlTypeName;
            }
            set
            {
                _sqlTypeName = value;
            }
        }
        public object SqlType
        {
            get
            {
                return _sqlType;
            }
            set
            {
                // Unboxes to TNativeSqlType, so a value of another type throws
                // InvalidCastException, and null throws when TNativeSqlType is a value type.
                _sqlType = (TNativeSqlType)value;
            }
        }

        #endregion

        #region Member Functions

        public object GetValueByLookup(object lookupValue)
        {
            // Exact pass using Equals on each display value, so strings must match in case and
            // boxed numbers in type (int 1 does not equal long 1); dictionary keys are never null,
            // so a null result means no match.
            foreach (KeyValuePair<object, object> pair in _lookupList)
            {
                if (pair.Value != null && pair.Value.Equals(lookupValue))
                {
                    return pair.Key;
                }
            }
            // attempt partial search
            if (lookupValue is string)
            {
                string toCompare = (string)lookupValue;
                toCompare = toCompare.ToLower().Replace(" ", String.Empty);
                // This pass runs only for string input and skips display values that are not
                // strings.
                foreach (KeyValuePair<object, object> pair in _lookupList)
                {
                    if (pair.Value is string)
                    {
                        string comparee = (string)pair.Value;
                        comparee = comparee.ToLower().Replace(" ", String.Empty);
                        // A match in either direction is accepted, so "read" matches "Read Only"
                        // (stored as "readonly"), and the first match in dictionary order is
                        // returned. An empty string on either side matches nothing.
                        if (toCompare.Length > 0 && comparee.Length > 0 && (comparee.Contains(toCompare) || toCompare.Contains(comparee)))
                        {
                            return pair.Key;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region ITraceColumnDef Members


        public string TooltipText
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
            }
        }


        public int ColumnCode
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        #endregion
    }
}
