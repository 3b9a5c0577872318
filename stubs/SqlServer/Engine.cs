// Stand-in for SQL Server: its databases, one DataSet each, kept as <database>.xml (with schema) in the
// data folder, loaded at start and written after each change; a database not met before starts empty.
// It carries out only the statement forms that the project sends: USE, DROP TABLE, CREATE TABLE,
// INSERT ... VALUES, and SELECT with WHERE (=, LIKE, AND) and ORDER BY. Anything else is an SQL error.
// Names compare as SQL Server compares them: case and trailing spaces do not count; a table without
// an owner is dbo's (the owner is kept as the table's extended property "owner").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    class SqlError : Exception
    {
        public int Number;

        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// What one statement gave: a database change, a result set, or a row count (-1 for none).
    /// </summary>
    class Result
    {
        public string Database;
        public DataTable Rows;
        public int Count = -1;
    }

    class Engine
    {
        private string _folder;
        private Dictionary<string, DataSet> _databases = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);

        public Engine(string folder)
        {
            _folder = folder;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                DataSet database = new DataSet();
                database.ReadXml(file);
                _databases[Path.GetFileNameWithoutExtension(file)] = database;
            }
        }

        /// <summary>
        /// Carries out the statements in turn, adding each one's result; an error stops the rest.
        /// </summary>
        public void Execute(string database, string sql, Dictionary<string, object> parameters, List<Result> results)
        {
            lock (_databases)
            {
                List<string> changed = new List<string>();
                try
                {
                    // Each statement runs and is saved as soon as it is reached, so statements
                    // ahead of a syntax error have already taken effect. SQL Server parses the
                    // whole batch first and runs none of it when any part fails to parse.
                    new Statements(this, sql, database, parameters, changed).Run(results);
                }
                finally
                {
                    foreach (string name in changed)
                        _databases[name].WriteXml(Path.Combine(_folder, name + ".xml"), XmlWriteMode.WriteSchema);
                }
            }
        }

        public DataSet GetDatabase(string name)
        {
            DataSet database;
            if (!_databases.TryGetValue(name, out database))
            {
                database = new DataSet(name);
                _databases[name] = database;
            }
            return database;
        }
    }

    class Token
    {
        public char Kind;
        public string Text;

        public Token(char kind, string text)
        {
            Kind = kind;
            Text = text;
        }
    }

    /// <summary>
    /// A column of the statement's table (Name, then Column once the table is known) or a value.
    /// </summary>
    class Operand
    {
        public string Name;
        public DataColumn Column;
        public object Value;
        public bool Like;
        public bool Descending;
    }

    class Statements
    {
        private Engine _engine;
        private List<Token> _tokens;
        private int _pos;
        private string _database;
        private Dictionary<string, object> _parameters;
        private List<string> _changed;

        public Statements(Engine engine, string sql, string database, Dictionary<string, object> parameters, List<string> changed)
        {
            _engine = engine;
            _tokens = Tokenize(sql);
            _database = database;
            _parameters = parameters;
            _changed = changed;
        }

        public void Run(List<Result> results)
        {
            while (_pos < _tokens.Count)
            {
                if (IsSymbol(";"))
                {
                    _pos++;
                    continue;
                }
                Token token = Next();
                Result result = new Result();
                if (IsWord(token, "USE"))
                {
                    _database = Name();
                    // A database not known yet is made here, empty. SQL Server instead refuses USE
                    // of a database that does not exist, with error 911.
                    _engine.GetDatabase(_database);
                    result.Database = _database;
                }
                else if (IsWord(token, "DROP"))
                    Drop();
                else if (IsWord(token, "CREATE"))
                    Create();
                else if (IsWord(token, "INSERT"))
                    result.Count = Insert();
                else if (IsWord(token, "SELECT"))
                    result.Rows = Select();
                else
                    throw new SqlError(50000, "The statement '" + token.Text + "' is not supported by this stand-in.");
                results.Add(result);
            }
        }

        #region Statements

        private void Drop()
        {
            Expect("TABLE");
            string database, owner, name;
            DataTable table = Table(out database, out owner, out name);
            if (table == null)
                throw new SqlError(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
            _engine.GetDatabase(database).Tables.Remove(table);
            Changed(database);
        }

        private void Create()
        {
            Expect("TABLE");
            string database, owner, name;
            if (Table(out database, out owner, out name) != null)
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            DataTable table = new DataTable(name);
            table.ExtendedProperties["owner"] = owner;
            Expect("(");
            do
            {
                if (IsWord(Peek(), "PRIMARY"))
                {
                    _pos++;
                    Expect("KEY");
                    if (IsWord(Peek(), "CLUSTERED") || IsWord(Peek(), "NONCLUSTERED"))
                        _pos++;
                    Expect("(");
                    List<DataColumn> key = new List<DataColumn>();
                    do
                    {
                        key.Add(Column(table, Name()));
                        if (IsWord(Peek(), "ASC") || IsWord(Peek(), "DESC"))
                            _pos++;
                    }
                    while (Comma());
                    Expect(")");
                    table.PrimaryKey = key.ToArray();
                }
                else
                {
                    DataColumn column = table.Columns.Add(Name(), ColumnType(TypeName()));
                    while (true)
                    {
                        if (IsWord(Peek(), "IDENTITY"))
                        {
                            _pos++;
                            Expect("(");
                            column.AutoIncrementSeed = long.Parse(Next().Text);
                            Expect(",");
                            column.AutoIncrementStep = long.Parse(Next().Text);
                            Expect(")");
                            column.AutoIncrement = true;
                        }
                        else if (IsWord(Peek(), "NOT"))
                        {
                            _pos++;
                            Expect("NULL");
                            column.AllowDBNull = false;
                        }
                        else if (IsWord(Peek(), "NULL"))
                            _pos++;
                        else
                            break;
                    }
                }
            }
            while (Comma());
            Expect(")");
            _engine.GetDatabase(database).Tables.Add(table);
            Changed(database);
        }

        private int Insert()
        {
            if (IsWord(Peek(), "INTO"))
                _pos++;
            string database, owner, name;
            DataTable table = Table(out database, out owner, out name);
            if (table == null)
                throw InvalidObject(name);
            List<DataColumn> columns = new List<DataColumn>();
            Expect("(");
            do
                columns.Add(Column(table, Name()));
            while (Comma());
            Expect(")");
            Expect("VALUES");
            Expect("(");
            DataRow row = table.NewRow();
            int count = 0;
            do
            {
                Operand value = Operand();
                if (count >= columns.Count || value.Name != null)
                    throw new SqlError(109, "The INSERT statement's values do not match its columns.");
                // An explicit value for an IDENTITY column is stored as given. SQL Server refuses
                // such a value with error 544 unless IDENTITY_INSERT is on for the table.
                row[columns[count++]] = value.Value ?? DBNull.Value;
            }
            while (Comma());
            Expect(")");
            if (count != columns.Count)
                throw new SqlError(109, "The INSERT statement's values do not match its columns.");
            table.Rows.Add(row);
            Changed(database);
            // Only one parenthesized VALUES list is read, so a successful insert counts 1. SQL
            // Server also accepts several row lists separated by commas.
            return 1;
        }

        private DataTable Select()
        {
            List<Operand> items = new List<Operand>();
            do
            {
                if (IsSymbol("*"))
                {
                    _pos++;
                    items.Add(null);
                }
                else
                    items.Add(Operand());
            }
            while (Comma());

            DataTable table = null;
            if (IsWord(Peek(), "FROM"))
            {
                _pos++;
                string database, owner, name;
                table = Table(out database, out owner, out name);
                if (table == null)
                    throw InvalidObject(name);
            }

            List<Operand[]> conditions = new List<Operand[]>();
            if (IsWord(Peek(), "WHERE"))
            {
                do
                {
                    _pos++;
                    Operand left = Resolve(table, Operand());
                    bool like = IsWord(Peek(), "LIKE");
                    if (!like && !IsSymbol("="))
                        throw Syntax(Peek());
                    _pos++;
                    Operand right = Resolve(table, Operand());
                    right.Like = like;
                    conditions.Add(new Operand[] { left, right });
                }
                while (IsWord(Peek(), "AND"));
            }

            List<Operand> order = new List<Operand>();
            if (IsWord(Peek(), "ORDER"))
            {
                _pos++;
                Expect("BY");
                do
                {
                    Operand key = Resolve(table, Operand());
                    key.Descending = IsWord(Peek(), "DESC");
                    if (IsWord(Peek(), "ASC") || IsWord(Peek(), "DESC"))
                        _pos++;
                    order.Add(key);
                }
                while (Comma());
            }

            DataTable result = new DataTable();
            List<Operand> columns = new List<Operand>();
            foreach (Operand item in items)
            {
                if (item == null && table == null)
                    throw new SqlError(263, "Must specify table to select from.");
                if (item == null)
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        Operand all = new Operand();
                        all.Column = column;
                        columns.Add(all);
                    }
                }
                else
                    columns.Add(Resolve(table, item));
            }
            foreach (Operand column in columns)
                result.Columns.Add(column.Column != null ? column.Column.ColumnName : "", column.Column != null ? column.Column.DataType : column.Value != null ? column.Value.GetType() : typeof(string));

            List<DataRow> rows = new List<DataRow>();
            if (table == null)
                rows.Add(null);
            else
            {
                foreach (DataRow row in table.Rows)
                {
                    bool match = true;
                    foreach (Operand[] condition in conditions)
                    {
                        object left = Value(condition[0], row), right = Value(condition[1], row);
                        match &= left != DBNull.Value && right != DBNull.Value && (condition[1].Like ? Like(left, right) : Compare(left, right) == 0);
                    }
                    if (match)
                        rows.Add(row);
                }
            }
            rows.Sort(delegate(DataRow a, DataRow b)
            {
                foreach (Operand key in order)
                {
                    int c = CompareNullsFirst(Value(key, a), Value(key, b)) * (key.Descending ? -1 : 1);
                    if (c != 0)
                        return c;
                }
                return 0;
            });

            foreach (DataRow row in rows)
            {
                object[] values = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                    values[i] = Value(columns[i], row);
                result.Rows.Add(values);
            }
            return result;
        }

        #endregion

        #region Names and values

        /// <summary>
        /// [database.][owner.]table, also database..table; null when the table does not exist.
        /// </summary>
        private DataTable Table(out string database, out string owner, out string name)
        {
            List<string> parts = new List<string>();
            parts.Add(Name());
            while (IsSymbol("."))
            {
                _pos++;
                parts.Add(IsSymbol(".") ? "" : Name());
            }
            name = parts[parts.Count - 1];
            database = parts.Count > 2 ? parts[parts.Count - 3] : _database;
            owner = parts.Count > 1 && parts[parts.Count - 2].Length > 0 ? parts[parts.Count - 2] : "dbo";
            return Find(database, owner, name);
        }

        private DataTable Find(string database, string owner, string name)
        {
            foreach (DataTable table in _engine.GetDatabase(database).Tables)
            {
                if (Same(table.TableName, name) && Same(table.ExtendedProperties["owner"] as string ?? "dbo", owner))
                    return table;
            }
            return null;
        }

        private Operand Operand()
        {
            Token token = Next();
            Operand operand = new Operand();
            if (token.Kind == 's')
                operand.Value = token.Text;
            else if (token.Kind == 'n')
                operand.Value = decimal.Parse(token.Text, CultureInfo.InvariantCulture);
            else if (token.Kind == 'p')
            {
                if (!_parameters.TryGetValue(token.Text, out operand.Value))
                    throw new SqlError(137, "Must declare the scalar variable \"" + token.Text + "\".");
            }
            else if (token.Kind == 'w' && IsSymbol("("))
            {
                _pos++;
                // Of SERVERPROPERTY only ProductVersion is known, and it is answered with the
                // version from Server rather than a SQL Server release. Any other property gives
                // error 195 here, where SQL Server returns NULL for a property name it does not
                // know.
                if (IsWord(token, "CAST"))
                {
                    operand = Operand();
                    Expect("AS");
                    // The target type is read and dropped, so the value keeps the type it had:
                    // CAST('1' AS int) stays the string '1', where SQL Server converts it.
                    TypeName();
                }
                else if (IsWord(token, "OBJECT_ID"))
                    operand.Value = ObjectId(Next().Text);
                else if (IsWord(token, "SERVERPROPERTY") && Same(Next().Text, "ProductVersion"))
                    operand.Value = Server.Version.ToString();
                else
                    throw new SqlError(195, "'" + token.Text + "' is not a recognized built-in function name.");
                Expect(")");
            }
            else if (IsWord(token, "NULL"))
                operand.Value = null;
            else if (token.Kind == 'w' || token.Kind == 'i')
            {
                operand.Name = token.Text.TrimEnd(' ');
                while (IsSymbol("."))
                {
                    _pos++;
                    operand.Name = Name();
                }
            }
            else
                throw Syntax(token);
            return operand;
        }

        /// <summary>
        /// The id of the name in the database's sysobjects table, null when it has none.
        /// </summary>
        private object ObjectId(string name)
        {
            // Ids come only from a table named sysobjects, kept like any other table and matched
            // on the whole argument text. A table made by CREATE TABLE here therefore has no id,
            // and 'dbo.t' finds nothing unless a row's name holds that text. SQL Server gives an
            // id for every object.
            DataTable objects = Find(_database, "dbo", "sysobjects");
            if (objects != null)
            {
                foreach (DataRow row in objects.Rows)
                {
                    if (!row.IsNull("name") && Compare(row["name"], name) == 0)
                        return row["id"];
                }
            }
            return null;
        }

        private Operand Resolve(DataTable table, Operand operand)
        {
            if (operand.Name != null)
            {
                if (table == null)
                    throw InvalidColumn(operand.Name);
                operand.Column = Column(table, operand.Name);
            }
            return operand;
        }

        private static DataColumn Column(DataTable table, string name)
        {
            foreach (DataColumn column in table.Columns)
            {
                if (Same(column.ColumnName, name))
                    return column;
            }
            throw InvalidColumn(name);
        }

        private static object Value(Operand operand, DataRow row)
        {
            return operand.Column != null ? row[operand.Column] : operand.Value ?? DBNull.Value;
        }

        private static Type ColumnType(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "bit": return typeof(bool);
                case "datetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "image": return typeof(byte[]);
                case "nvarchar":
                case "ntext": return typeof(string);
            }
            throw new SqlError(2715, "Cannot find data type " + name + ".");
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object value)
        {
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        /// <summary>
        /// Numbers by value, text without case and trailing spaces, text against another type as that type.
        /// </summary>
        private static int Compare(object a, object b)
        {
            if (a is string && !(b is string))
                a = Convert.ChangeType(a, b.GetType(), CultureInfo.InvariantCulture);
            else if (b is string && !(a is string))
                b = Convert.ChangeType(b, a.GetType(), CultureInfo.InvariantCulture);
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            if (a is string)
                return string.Compare(((string)a).TrimEnd(' '), ((string)b).TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            return Comparer.Default.Compare(a, b);
        }

        private static int CompareNullsFirst(object a, object b)
        {
            if (a == DBNull.Value || b == DBNull.Value)
                return (a == DBNull.Value ? 0 : 1) - (b == DBNull.Value ? 0 : 1);
            return Compare(a, b);
        }

        /// <summary>
        /// LIKE patterns: % any run, _ any one character, [...] a set; case does not count.
        /// </summary>
        private static bool Like(object value, object pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            string text = Convert.ToString(pattern, CultureInfo.InvariantCulture);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else if (c == '[' && text.IndexOf(']', i) > i)
                {
                    regex.Append(text, i, text.IndexOf(']', i) - i + 1);
                    i = text.IndexOf(']', i);
                }
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            return Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private void Changed(string database)
        {
            if (!_changed.Contains(database))
                _changed.Add(database);
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Tokens: w word, i [quoted] or "quoted" name, s 'string', n number, p @parameter, o symbol.
        /// </summary>
        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                }
                else if (c == '[' || c == '"' || c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    if (c == 'N' || c == 'n')
                        c = sql[++i];
                    char close = c == '[' ? ']' : c;
                    StringBuilder text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length)
                            throw new SqlError(105, "Unclosed quotation mark after the character string '" + text + "'.");
                        if (sql[i] == close && i + 1 < sql.Length && sql[i + 1] == close)
                            i++;
                        else if (sql[i] == close)
                            break;
                        text.Append(sql[i++]);
                    }
                    i++;
                    tokens.Add(new Token(c == '\'' ? 's' : 'i', text.ToString()));
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$' || (char.IsDigit(c) && sql[i] == '.')))
                        i++;
                    // A name starting with # is an ordinary table here, kept in the database file.
                    // SQL Server makes a temporary table in tempdb that ends with the session.
                    tokens.Add(new Token(char.IsDigit(c) ? 'n' : c == '@' ? 'p' : 'w', sql.Substring(start, i - start)));
                }
                else
                    tokens.Add(new Token('o', sql[i++].ToString()));
            }
            return tokens;
        }

        private Token Peek()
        {
            return _pos < _tokens.Count ? _tokens[_pos] : new Token('o', "");
        }

        private Token Next()
        {
            if (_pos >= _tokens.Count)
                throw new SqlError(102, "Incorrect syntax near the end of the statement.");
            return _tokens[_pos++];
        }

        private string Name()
        {
            Token token = Next();
            if (token.Kind != 'w' && token.Kind != 'i')
                throw Syntax(token);
            return token.Text.TrimEnd(' ');
        }

        /// <summary>
        /// A type name with its size, such as nvarchar(128); the size is not kept.
        /// </summary>
        private string TypeName()
        {
            string name = Name();
            if (IsSymbol("("))
            {
                // A declared size such as 128 is skipped, so longer strings are stored whole,
                // where SQL Server rejects them as truncated.
                _pos += 2;
                Expect(")");
            }
            return name;
        }

        private static bool IsWord(Token token, string word)
        {
            return token.Kind == 'w' && string.Equals(token.Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(string symbol)
        {
            return Peek().Kind == 'o' && Peek().Text == symbol;
        }

        private void Expect(string text)
        {
            Token token = Next();
            if ((token.Kind != 'o' && token.Kind != 'w') || !string.Equals(token.Text, text, StringComparison.OrdinalIgnoreCase))
                throw Syntax(token);
        }

        private bool Comma()
        {
            if (!IsSymbol(","))
                return false;
            _pos++;
            return true;
        }

        private static SqlError Syntax(Token token)
        {
            return new SqlError(102, "Incorrect syntax near '" + token.Text + "'.");
        }

        private static SqlError InvalidObject(string name)
        {
            return new SqlError(208, "Invalid object name '" + name + "'.");
        }

        private static SqlError InvalidColumn(string name)
        {
            return new SqlError(207, "Invalid column name '" + name + "'.");
        }

        #endregion
    }
}
