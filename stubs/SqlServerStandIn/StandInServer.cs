// A stand-in for SQL Server, for the WenKu project only: it is not SQL Server.
// It listens on 127.0.0.1 and speaks just enough TDS for System.Data.SqlClient (pre-login without
// encryption, any SQL login, RPC calls), keeps the tables of a schema file in an in-memory SQLite
// database, and plays the procedures that WenKu.DAL's DAOBaseClass calls, for any table T:
// sp_pkeys and proc_T_Insert/_Update/_Delete/_Select/_GetRecordByPage.
// Usage: SqlServerStandIn <port> <schema file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The pre-login reply is a fixed packet that always turns encryption off, whatever the client
    /// asks for, unlike SQL Server, which negotiates encryption with the client.
    /// </summary>
    public class StandInServer
    {
        // Chinese_PRC_CI_AS: VarChar values then arrive in code page 936
        static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        static readonly Encoding Gbk;
        // sp_pkeys: the primary key columns of @table_name
        const string PrimaryKeys = "SELECT name AS COLUMN_NAME FROM pragma_table_info(@table_name) WHERE pk > 0 ORDER BY pk";
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

        static StandInServer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Gbk = Encoding.GetEncoding(936);
        }

        public static void Main(string[] args)
        {
            new StandInServer(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>creates the tables of the CREATE TABLE statements in the schema file</summary>
        public StandInServer(string schemaFile)
        {
            db.Open();
            foreach (string batch in Regex.Split(File.ReadAllText(schemaFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match create = Regex.Match(batch, @"^\s*CREATE\s+TABLE\b[\s\S]*", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                if (create.Success)
                    Command(Regex.Replace(create.Value, @"\bint\s+IDENTITY\s*\([^)]*\)", "INTEGER", RegexOptions.IgnoreCase), null).ExecuteNonQuery();
            }
        }

        public void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        int type;
                        byte[] message = Receive(stream, out type);
                        if (type == 0x12) Send(stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                        else if (type == 0x10) Send(stream, LoginReply());
                        else if (type == 0x03) Send(stream, Rpc(message));
                        else Send(stream, Done(0xFD, 0, 0, 0));
                    }
                }
                catch (EndOfStreamException) { }
                catch (IOException) { }
            }
        }

        #region packets

        static byte[] Receive(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header;
            do
            {
                header = ReadExactly(stream, 8);
                int length = (header[2] << 8) | header[3];
                message.Write(ReadExactly(stream, length - 8));
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        static void Send(Stream stream, byte[] reply)
        {
            const int payload = 4096 - 8;
            for (int offset = 0; offset == 0 || offset < reply.Length; offset += payload)
            {
                int length = Math.Min(payload, reply.Length - offset);
                bool last = offset + length >= reply.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 0, 0 };
                stream.Write(header);
                stream.Write(reply, offset, length);
            }
        }

        #endregion

        #region tokens

        static byte[] LoginReply()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            string program = "WenKu SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            BVarChar(w, program);
            w.Write(new byte[] { 0x0C, 0x00, 0x00, 0x00 });
            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
            w.Write(Collation);
            w.Write((byte)0x00);
            w.Write(Done(0xFD, 0, 0, 0));
            return ms.ToArray();
        }

        /// <summary>DONE, DONEPROC or DONEINPROC; the client adds up the counts of commands other than SELECT (C1)</summary>
        static byte[] Done(byte token, ushort status, byte command, long count)
        {
            byte[] done = new byte[13];
            done[0] = token;
            BitConverter.GetBytes(status).CopyTo(done, 1);
            done[3] = command;
            BitConverter.GetBytes(count).CopyTo(done, 5);
            return done;
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>a result set: COLMETADATA, a ROW each, and DONEINPROC with the row count</summary>
        static void ResultSet(BinaryWriter w, SqliteDataReader reader)
        {
            bool[] isInt = new bool[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
                w.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 });
                // Each column goes out either as a 4-byte int or as nvarchar text, whatever type
                // the table declares, unlike SQL Server, which sends each column with its own
                // type.
                w.Write(isInt[i] ? new byte[] { 0x26, 0x04 } : new byte[] { 0xE7, 0x40, 0x1F });
                if (!isInt[i]) w.Write(Collation);
                BVarChar(w, reader.GetName(i));
            }
            long rows = 0;
            for (; reader.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i)) w.Write(isInt[i] ? new byte[] { 0x00 } : new byte[] { 0xFF, 0xFF });
                    else if (isInt[i]) { w.Write((byte)0x04); w.Write(Convert.ToInt32(reader.GetValue(i))); }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i)));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }
            w.Write(Done(0xFF, 0x11, 0xC1, rows));
        }

        /// <summary>RETURNVALUE of an int output parameter, matched by the client on its name</summary>
        static void ReturnValue(BinaryWriter w, Parameter parameter, int value)
        {
            w.Write((byte)0xAC);
            w.Write((ushort)parameter.Ordinal);
            BVarChar(w, parameter.Name);
            w.Write(new byte[] { 0x01, 0, 0, 0, 0, 0, 0, 0x26, 0x04, 0x04 });
            w.Write(value);
        }

        static byte[] Error(string message)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            byte[] text = Encoding.Unicode.GetBytes(message);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(text);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
            w.Write(Done(0xFE, 0x02, 0, 0));
            return ms.ToArray();
        }

        #endregion

        #region procedures

        class Parameter
        {
            public string Name;
            public int Ordinal;
            public bool Output;
            public object Value;
            public string Column { get { return Name.TrimStart('@'); } }
        }

        byte[] Rpc(byte[] message)
        {
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(message));
                r.ReadBytes(r.ReadInt32() - 4);
                string procedure = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
                r.ReadUInt16();
                List<Parameter> parameters = new List<Parameter>();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    Parameter p = new Parameter { Ordinal = parameters.Count };
                    p.Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    p.Output = (r.ReadByte() & 0x01) != 0;
                    p.Value = ReadValue(r);
                    parameters.Add(p);
                }
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                lock (db)
                    Play(w, procedure, parameters);
                w.Write(Done(0xFE, 0, 0, 0));
                return ms.ToArray();
            }
            catch (Exception e)
            {
                // Every failure comes back as error number 50000 at severity 16, carrying the
                // exception text, unlike SQL Server, whose errors carry their own numbers and
                // states.
                return Error(e.Message);
            }
        }

        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // int
                    r.ReadByte();
                    return r.ReadByte() == 0 ? null : (object)r.ReadInt32();
                case 0xA7: // varchar; varchar(max), of max length FFFF, comes in chunks up to a zero length
                    int maxLength = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (maxLength == 0xFFFF)
                    {
                        if (r.ReadUInt64() == ulong.MaxValue) return null;
                        MemoryStream chunks = new MemoryStream();
                        for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                            chunks.Write(r.ReadBytes(chunk));
                        return Gbk.GetString(chunks.ToArray());
                    }
                    int length = r.ReadUInt16();
                    return length == 0xFFFF ? null : Gbk.GetString(r.ReadBytes(length));
                case 0x63: // ntext
                    r.ReadBytes(4 + 5);
                    int size = r.ReadInt32();
                    return size == -1 ? null : Encoding.Unicode.GetString(r.ReadBytes(size));
                default:
                    throw new NotSupportedException("The stand-in does not take parameters of type 0x" + type.ToString("X2") + ".");
            }
        }

        void Play(BinaryWriter w, string procedure, List<Parameter> parameters)
        {
            Func<string, Parameter> named = name => parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            Func<string, string> text = name => named(name) == null ? null : (string)named(name).Value;
            if (procedure.Equals("sp_pkeys", StringComparison.OrdinalIgnoreCase))
            {
                using (SqliteDataReader reader = Command(PrimaryKeys, parameters).ExecuteReader())
                    ResultSet(w, reader);
                return;
            }
            // No stored procedures exist here: sp_pkeys and the proc_T_ calls are played from
            // their names for any table with a primary key, and the condition and order texts run
            // as SQLite SQL rather than T-SQL, unlike SQL Server, which runs the procedures
            // defined in the database.
            Match call = Regex.Match(procedure, @"^proc_(\w+)_(Insert|Update|Delete|Select|GetRecordByPage)$", RegexOptions.IgnoreCase);
            string key = call.Success ? Key(call.Groups[1].Value) : null;
            if (key == null)
                throw new NotSupportedException("Could not find stored procedure '" + procedure + "'.");
            string table = "[" + call.Groups[1].Value + "]";
            List<Parameter> inputs = parameters.Where(p => !p.Output).ToList();
            switch (call.Groups[2].Value.ToLowerInvariant())
            {
                case "insert":
                    w.Write(Done(0xFF, 0x11, 0xC5, Command("INSERT INTO " + table + " (" + string.Join(", ", inputs.Select(p => "[" + p.Column + "]"))
                        + ") VALUES (" + string.Join(", ", inputs.Select(p => p.Name)) + ")", inputs).ExecuteNonQuery()));
                    int id = Convert.ToInt32(Command("SELECT last_insert_rowid()", null).ExecuteScalar());
                    foreach (Parameter output in parameters.Where(p => p.Output))
                        ReturnValue(w, output, id);
                    break;
                case "update":
                    w.Write(Done(0xFF, 0x11, 0xC5, Command("UPDATE " + table + " SET " + string.Join(", ", inputs.Where(p => !p.Column.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(p => "[" + p.Column + "] = " + p.Name))
                        + " WHERE [" + key + "] = @" + key, inputs).ExecuteNonQuery()));
                    break;
                case "delete":
                    w.Write(Done(0xFF, 0x11, 0xC5, Command("DELETE FROM " + table + Where(text("@deleteConditions")), null).ExecuteNonQuery()));
                    break;
                case "select":
                    using (SqliteDataReader reader = Command("SELECT * FROM " + table + Where(text("@searchCondotions")) + OrderBy(text("@orderBys"), null)
                        + " LIMIT " + Convert.ToInt32(named("@topNum").Value), null).ExecuteReader())
                        ResultSet(w, reader);
                    break;
                default:
                    int pageSize = Convert.ToInt32(named("@pageSize").Value);
                    int pageIndex = Convert.ToInt32(named("@pageIndex").Value);
                    string where = Where(text("@searchCondotions"));
                    int recordCount = Convert.ToInt32(Command("SELECT COUNT(*) FROM " + table + where, null).ExecuteScalar());
                    using (SqliteDataReader reader = Command("SELECT * FROM " + table + where + OrderBy(text("@orderBys"), key)
                        + " LIMIT " + pageSize + " OFFSET " + (pageIndex - 1) * pageSize, null).ExecuteReader())
                        ResultSet(w, reader);
                    ReturnValue(w, named("@pageCount"), (recordCount + pageSize - 1) / pageSize);
                    ReturnValue(w, named("@recordCount"), recordCount);
                    break;
            }
        }

        static string Where(string conditions)
        {
            return string.IsNullOrWhiteSpace(conditions) ? "" : " WHERE " + conditions;
        }

        static string OrderBy(string orderBys, string key)
        {
            string order = string.IsNullOrWhiteSpace(orderBys) ? key : orderBys;
            return order == null ? "" : " ORDER BY " + order;
        }

        /// <summary>the primary key column of a table, null when there is no such table</summary>
        string Key(string table)
        {
            return (string)Command(PrimaryKeys, new List<Parameter> { new Parameter { Name = "@table_name", Value = table } }).ExecuteScalar();
        }

        SqliteCommand Command(string sql, List<Parameter> parameters)
        {
            SqliteCommand command = new SqliteCommand(sql, db);
            foreach (Parameter p in parameters ?? new List<Parameter>())
                command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            return command;
        }

        #endregion
    }
}
