// Stand-in for SQL Server: one client connection, speaking as much TDS 7.4 as SqlClient needs here:
// PRELOGIN without encryption, LOGIN7 (any login is accepted), SQL batches and RPC sp_executesql,
// answered with result sets, row counts and error tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    class Session
    {
        private const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        // Latin1_General, case-insensitive: LCID 1033 with its sort flags, sort id 52.
        private static readonly byte[] Collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private TcpClient _client;
        private Stream _stream;
        private Engine _engine;
        private string _loginDatabase = "master";
        private string _database = "master";
        private MemoryStream _buffer = new MemoryStream();
        private BinaryWriter _out;

        public Session(TcpClient client, Engine engine)
        {
            _client = client;
            _stream = client.GetStream();
            _engine = engine;
            _out = new BinaryWriter(_buffer, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    // A pooled connection taken again asks for a reset, so it is back in its login database.
                    if ((status & 0x18) != 0)
                        _database = _loginDatabase;
                    // The reset above restores only the database. SQL Server's reset also drops
                    // temporary tables and restores SET options.
                    if (type == 0x12)
                        PreLogin();
                    else if (type == 0x10)
                        Login(message);
                    else if (type == 0x01)
                        Batch(message);
                    else if (type == 0x03)
                        Rpc(message);
                    else
                        Error(new SqlError(50000, "Request type " + type + " is not supported by this stand-in"), 0xFD);
                    Send();
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _client.Close();
            }
        }

        #region Packets

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(header))
                    return null;
                if (message.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(data))
                    return null;
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] data)
        {
            int read = 0;
            while (read < data.Length)
            {
                int n = _stream.Read(data, read, data.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends what was written as a tabular response, in packets of at most 4096 bytes.
        /// </summary>
        private void Send()
        {
            _out.Flush();
            byte[] data = _buffer.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                // Packets are cut at 4096 bytes whatever size the client asked for at login, and
                // the login answer carries no packet-size change, which SQL Server sends.
                int length = Math.Min(4096 - 8, data.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
            _buffer.SetLength(0);
        }

        #endregion

        #region Requests

        private void PreLogin()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS (off), then their data.
            byte[] options = new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
            _out.Write(options);
            _out.Write(new byte[] { (byte)Server.Version.Major, (byte)Server.Version.Minor, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
        }

        private void Login(byte[] message)
        {
            // The database the login names (offset and length at 68 in LOGIN7), or master.
            string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
            // Any database name is accepted and made on first use. SQL Server fails the login with
            // error 4060 when the database does not exist.
            if (database.Length > 0)
                _loginDatabase = _database = database;

            string program = "SQL Server stand-in";
            _out.Write((byte)0xAD);
            _out.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            _out.Write((byte)1);
            _out.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(program);
            _out.Write(new byte[] { (byte)Server.Version.Major, (byte)Server.Version.Minor, 0, 0 });

            WriteDatabaseChange("master", _database);
            _out.Write((byte)0xE3);
            _out.Write((ushort)(1 + 1 + Collation.Length + 1));
            _out.Write((byte)7);
            _out.Write((byte)Collation.Length);
            _out.Write(Collation);
            _out.Write((byte)0);
            WriteDone(0xFD, 0, 0);
        }

        private void Batch(byte[] message)
        {
            int start = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            if (Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), 0xFD))
                WriteDone(0xFD, 0, 0);
        }

        /// <summary>
        /// Carries out sp_executesql: its statement with the parameters that follow the declarations.
        /// </summary>
        private void Rpc(byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            reader.BaseStream.Position = reader.ReadInt32();
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();

            List<object> values = new List<object>();
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                while (reader.BaseStream.Position < message.Length)
                {
                    string name = new string(reader.ReadChars(reader.ReadByte()));
                    // The status byte, which marks OUTPUT parameters, is skipped and no
                    // RETURNVALUE token is written, so output parameters get no value back, unlike
                    // with SQL Server.
                    reader.ReadByte();
                    object value = ReadValue(reader);
                    values.Add(value);
                    if (name.Length > 0)
                        parameters[name] = value;
                }
            }
            catch (NotSupportedException e)
            {
                Error(new SqlError(50000, e.Message), 0xFE);
                return;
            }

            if (string.Compare(procedure, "sp_executesql", true) != 0 || values.Count == 0)
            {
                Error(new SqlError(2812, "Could not find stored procedure '" + procedure + "'."), 0xFE);
                return;
            }
            if (Execute(values[0].ToString(), parameters, 0xFF))
            {
                _out.Write((byte)0x79);
                _out.Write(0);
                WriteDone(0xFE, 0, 0);
            }
        }

        /// <summary>
        /// Runs the statements and writes their results; an error ends the request.
        /// </summary>
        private bool Execute(string sql, Dictionary<string, object> parameters, byte doneToken)
        {
            List<Result> results = new List<Result>();
            SqlError error = null;
            try
            {
                _engine.Execute(_database, sql, parameters, results);
            }
            catch (SqlError e)
            {
                error = e;
            }
            catch (Exception e)
            {
                error = new SqlError(50000, e.Message);
            }

            foreach (Result result in results)
            {
                if (result.Database != null)
                {
                    WriteDatabaseChange(_database, result.Database);
                    _database = result.Database;
                    WriteDone(doneToken, DoneMore, 0);
                }
                else if (result.Rows != null)
                {
                    WriteRows(result.Rows);
                    WriteDone(doneToken, DoneMore | DoneCount, result.Rows.Rows.Count);
                }
                else
                {
                    WriteDone(doneToken, (ushort)(DoneMore | (result.Count >= 0 ? DoneCount : 0)), Math.Max(result.Count, 0));
                }
            }
            if (error == null)
                return true;
            Error(error, doneToken == 0xFF ? (byte)0xFE : doneToken);
            return false;
        }

        #endregion

        #region Values

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            int length;
            switch (type)
            {
                case 0x26: // INTN
                    reader.ReadByte();
                    length = reader.ReadByte();
                    if (length == 1) return reader.ReadByte();
                    if (length == 2) return reader.ReadInt16();
                    if (length == 4) return reader.ReadInt32();
                    if (length == 8) return reader.ReadInt64();
                    return null;
                case 0x68: // BITN
                    reader.ReadByte();
                    return reader.ReadByte() == 0 ? null : (object)(reader.ReadByte() != 0);
                case 0x6F: // DATETIMN
                    reader.ReadByte();
                    length = reader.ReadByte();
                    if (length == 0)
                        return null;
                    if (length == 4)
                        return BaseDate.AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16());
                    return BaseDate.AddDays(reader.ReadInt32()).AddMilliseconds(Math.Round(reader.ReadUInt32() * 10 / 3.0));
                case 0x24: // GUID
                    reader.ReadByte();
                    length = reader.ReadByte();
                    return length == 0 ? null : (object)new Guid(reader.ReadBytes(16));
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    int maxLength = reader.ReadUInt16();
                    bool text = type == 0xE7 || type == 0xEF;
                    if (text)
                        reader.ReadBytes(5);
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(reader) : ReadBytes(reader, reader.ReadUInt16(), 0xFFFF);
                    return data == null || !text ? (object)data : Encoding.Unicode.GetString(data);
                case 0x63: // NTEXT
                case 0x22: // IMAGE
                    reader.ReadInt32();
                    if (type == 0x63)
                        reader.ReadBytes(5);
                    byte[] large = ReadBytes(reader, reader.ReadInt32(), -1);
                    return large == null || type == 0x22 ? (object)large : Encoding.Unicode.GetString(large);
                // Parameter types not listed, such as decimal, float or varchar, are refused here,
                // though SQL Server takes them.
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by this stand-in");
            }
        }

        private static byte[] ReadBytes(BinaryReader reader, int length, int nullLength)
        {
            return length == nullLength ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream data = new MemoryStream();
            int chunk;
            while ((chunk = reader.ReadInt32()) != 0)
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }

        /// <summary>
        /// COLMETADATA and one ROW a row: whole numbers, bit, datetime, uniqueidentifier and
        /// varbinary(max) keep their type, anything else is sent as nvarchar(max).
        /// </summary>
        private void WriteRows(DataTable table)
        {
            _out.Write((byte)0x81);
            _out.Write((ushort)table.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                _out.Write(0);
                // Every column is flagged nullable, NOT NULL ones too. Text columns are described
                // as nvarchar(max) whatever size was declared, so the schema a client reads back
                // differs from SQL Server's.
                _out.Write((ushort)0x0001);
                int size = IntegerSize(column.DataType);
                if (size > 0)
                    _out.Write(new byte[] { 0x26, (byte)size });
                else if (column.DataType == typeof(bool))
                    _out.Write(new byte[] { 0x68, 1 });
                else if (column.DataType == typeof(DateTime))
                    _out.Write(new byte[] { 0x6F, 8 });
                else if (column.DataType == typeof(Guid))
                    _out.Write(new byte[] { 0x24, 16 });
                else if (column.DataType == typeof(byte[]))
                    _out.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                else
                {
                    _out.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                    _out.Write(Collation);
                }
                WriteBVarChar(column.ColumnName);
            }

            foreach (DataRow row in table.Rows)
            {
                _out.Write((byte)0xD1);
                foreach (DataColumn column in table.Columns)
                    WriteValue(column.DataType, row[column]);
            }
        }

        private void WriteValue(Type type, object value)
        {
            int size = IntegerSize(type);
            bool isNull = value == DBNull.Value;
            if (size > 0 || type == typeof(bool) || type == typeof(DateTime) || type == typeof(Guid))
            {
                if (isNull)
                {
                    _out.Write((byte)0);
                }
                else if (size > 0)
                {
                    _out.Write((byte)size);
                    _out.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
                }
                else if (type == typeof(bool))
                {
                    _out.Write((byte)1);
                    _out.Write((bool)value);
                }
                else if (type == typeof(DateTime))
                {
                    DateTime date = (DateTime)value;
                    _out.Write((byte)8);
                    _out.Write((date.Date - BaseDate).Days);
                    _out.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else
                {
                    _out.Write((byte)16);
                    _out.Write(((Guid)value).ToByteArray());
                }
                return;
            }

            byte[] data = isNull ? null : type == typeof(byte[]) ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value));
            if (data == null)
            {
                _out.Write(ulong.MaxValue);
                return;
            }
            _out.Write((ulong)data.Length);
            if (data.Length > 0)
            {
                _out.Write(data.Length);
                _out.Write(data);
            }
            _out.Write(0);
        }

        private static int IntegerSize(Type type)
        {
            if (type == typeof(byte)) return 1;
            if (type == typeof(short)) return 2;
            if (type == typeof(int)) return 4;
            if (type == typeof(long)) return 8;
            return 0;
        }

        #endregion

        #region Tokens

        private void WriteBVarChar(string value)
        {
            _out.Write((byte)value.Length);
            _out.Write(Encoding.Unicode.GetBytes(value));
        }

        private void WriteDatabaseChange(string oldName, string newName)
        {
            _out.Write((byte)0xE3);
            _out.Write((ushort)(1 + 1 + newName.Length * 2 + 1 + oldName.Length * 2));
            _out.Write((byte)1);
            WriteBVarChar(newName);
            WriteBVarChar(oldName);
        }

        private void WriteDone(byte token, ushort status, long count)
        {
            _out.Write(token);
            _out.Write(status);
            _out.Write((ushort)0);
            _out.Write(count);
        }

        private void Error(SqlError error, byte doneToken)
        {
            string server = "localhost";
            _out.Write((byte)0xAA);
            _out.Write((ushort)(4 + 1 + 1 + 2 + error.Message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            _out.Write(error.Number);
            // State is always 1, severity 16 and line number 1 (written below) for every error.
            // SQL Server reports each error's own severity and state and the line of the failing
            // statement.
            _out.Write((byte)1);
            _out.Write((byte)16);
            _out.Write((ushort)error.Message.Length);
            _out.Write(Encoding.Unicode.GetBytes(error.Message));
            WriteBVarChar(server);
            _out.Write((byte)0);
            _out.Write(1);
            WriteDone(doneToken, DoneError, 0);
        }

        #endregion
    }
}
