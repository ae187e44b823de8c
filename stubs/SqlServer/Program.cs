// Stand-in for Microsoft SQL Server, which cannot be had on these machines. It speaks the part of
// TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches and
// sp_executesql with NVARCHAR parameters) and hands every statement on to one in-memory SQLite
// database, after rewriting the few T-SQL forms that BrineDex's queries use and SQLite lacks.
// Usage: SqlServer [port] [file.sql ...]   (port 1433 by default; the files run at start, in order)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        private static SqliteConnection objDb;
        private static readonly object objDbLock = new object();
        // Latin1_General_CI_AS: LCID 0x0409, sort id 52
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            int Port = 1433;
            // All connections share this one in-memory database, guarded by objDbLock, so
            // statements run one at a time and nothing survives exit. SQL Server runs sessions
            // concurrently and keeps data on disk.
            objDb = new SqliteConnection("Data Source=:memory:");
            objDb.Open();
            objDb.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // getdate returns local time as text in yyyy-MM-dd HH:mm:ss form, where SQL Server's
            // GETDATE returns a datetime value.
            objDb.CreateFunction("isnumeric", (object Value) => Value is long || Value is double || double.TryParse(Value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 1 : 0);
            foreach (string Arg in args)
            {
                if (int.TryParse(Arg, out int ArgPort))
                {
                    Port = ArgPort;
                    continue;
                }
                using SqliteCommand objCmd = objDb.CreateCommand();
                objCmd.CommandText = Rewrite(File.ReadAllText(Arg));
                objCmd.ExecuteNonQuery();
            }
            TcpListener objListener = new TcpListener(IPAddress.Loopback, Port);
            objListener.Start();
            Console.WriteLine("SQL Server stand-in listening at 127.0.0.1:{0}", Port);
            while (true)
            {
                TcpClient objClient = objListener.AcceptTcpClient();
                new Thread(() => Serve(objClient)).Start();
            }
        }

        private static void Serve(TcpClient objClient)
        {
            int PacketSize = 4096;
            using (NetworkStream objStream = objClient.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] Data = ReadMessage(objStream, out byte Type);
                        TokenWriter objOut = new TokenWriter();
                        switch (Type)
                        {
                            case 0x12:
                                WritePreLogin(objOut);
                                break;
                            case 0x10:
                                PacketSize = BitConverter.ToInt32(Data, 8);
                                WriteLogin(objOut, Data, PacketSize);
                                break;
                            case 0x01:
                                int HeadersLength = BitConverter.ToInt32(Data, 0);
                                Execute(objOut, Encoding.Unicode.GetString(Data, HeadersLength, Data.Length - HeadersLength), new List<string>(), false);
                                break;
                            case 0x03:
                                ExecuteRpc(objOut, Data);
                                break;
                            // Attention is acknowledged at once and nothing is cancelled, since
                            // each batch here has already finished before the next packet is read.
                            case 0x06:
                                objOut.Done(0xFD, 0x20, 0);
                                break;
                            // Any other packet type, such as a transaction manager request, closes
                            // the connection without a reply, where SQL Server would answer it.
                            default:
                                return;
                        }
                        objOut.Send(objStream, PacketSize);
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        private static byte[] ReadMessage(NetworkStream objStream, out byte Type)
        {
            MemoryStream objMessage = new MemoryStream();
            byte[] Header = new byte[8];
            do
            {
                objStream.ReadExactly(Header, 0, 8);
                byte[] Data = new byte[(Header[2] << 8 | Header[3]) - 8];
                objStream.ReadExactly(Data, 0, Data.Length);
                objMessage.Write(Data, 0, Data.Length);
            }
            while ((Header[1] & 0x01) == 0);
            Type = Header[0];
            return objMessage.ToArray();
        }

        /// <summary>
        /// Always answers that encryption is not supported, whatever the client asks for, unlike
        /// SQL Server, which can negotiate TLS.
        /// </summary>
        private static void WritePreLogin(TokenWriter objOut)
        {
            // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, MARS, then the terminator and their data
            byte[] Options = { 0, 1, 2, 4 };
            byte[] Lengths = { 6, 1, 1, 1 };
            int Offset = Lengths.Length * 5 + 1;
            for (int i = 0; i < Lengths.Length; i++)
            {
                objOut.Byte(Options[i]);
                objOut.Byte((byte)(Offset >> 8));
                objOut.Byte((byte)Offset);
                objOut.Byte(0);
                objOut.Byte(Lengths[i]);
                Offset += Lengths[i];
            }
            objOut.Byte(0xFF);
            objOut.Bytes(new byte[] { 12, 0, 0x07, 0xD0, 0, 0 });
            objOut.Bytes(new byte[] { 0x02, 0x00, 0x00 });
        }

        private static void WriteLogin(TokenWriter objOut, byte[] Data, int PacketSize)
        {
            // No user name or password is checked, so any login succeeds. The database named in
            // the login is only echoed back; every name reaches the same SQLite database.
            string Database = Encoding.Unicode.GetString(Data, BitConverter.ToUInt16(Data, 68), BitConverter.ToUInt16(Data, 70) * 2);
            objOut.EnvChange(1, Database, "master");
            objOut.Byte(0xE3);
            objOut.UShort(8);
            objOut.Byte(7);
            objOut.Byte(5);
            objOut.Bytes(Collation);
            objOut.Byte(0);
            string ProgName = "Microsoft SQL Server";
            objOut.Byte(0xAD);
            objOut.UShort((ushort)(10 + ProgName.Length * 2));
            objOut.Byte(1);
            objOut.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            objOut.BVarChar(ProgName);
            objOut.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
            objOut.EnvChange(4, PacketSize.ToString(), "4096");
            objOut.Done(0xFD, 0, 0);
        }

        private static void ExecuteRpc(TokenWriter objOut, byte[] Data)
        {
            int Pos = BitConverter.ToInt32(Data, 0);
            int ProcID = BitConverter.ToUInt16(Data, Pos) == 0xFFFF ? BitConverter.ToUInt16(Data, Pos + 2) : 0;
            // Only sp_executesql is accepted; any other procedure call gets an error, where SQL
            // Server would run it.
            if (ProcID != 10)
            {
                objOut.Error("Only sp_executesql is supported by this stand-in.");
                objOut.Done(0xFE, 0x02, 0);
                return;
            }
            Pos += 6;
            List<string> Params = new List<string>();
            while (Pos < Data.Length)
            {
                int NameLength = Data[Pos] * 2;
                Params.Add(Encoding.Unicode.GetString(Data, Pos + 1, NameLength));
                Pos += NameLength + 2;
                // Only NVARCHAR parameters are accepted. SqlClient sends a parameter as another
                // TDS type when its SqlDbType is not NVarChar, and such a call is refused here.
                if (Data[Pos] != 0xE7)
                {
                    objOut.Error("Only NVARCHAR parameters are supported by this stand-in.");
                    objOut.Done(0xFE, 0x02, 0);
                    return;
                }
                int MaxLength = BitConverter.ToUInt16(Data, Pos + 1);
                Pos += 8;
                MemoryStream objValue = new MemoryStream();
                bool IsNull;
                if (MaxLength == 0xFFFF)
                {
                    IsNull = BitConverter.ToUInt64(Data, Pos) == ulong.MaxValue;
                    Pos += 8;
                    int ChunkLength;
                    while (!IsNull && (ChunkLength = BitConverter.ToInt32(Data, Pos)) > 0)
                    {
                        objValue.Write(Data, Pos + 4, ChunkLength);
                        Pos += 4 + ChunkLength;
                    }
                    Pos += IsNull ? 0 : 4;
                }
                else
                {
                    int Length = BitConverter.ToUInt16(Data, Pos);
                    IsNull = Length == 0xFFFF;
                    objValue.Write(Data, Pos + 2, IsNull ? 0 : Length);
                    Pos += 2 + (IsNull ? 0 : Length);
                }
                Params.Add(IsNull ? null : Encoding.Unicode.GetString(objValue.ToArray()));
            }
            // the names and values of @stmt and @params come first, then those of each parameter
            Execute(objOut, Params[1], Params.Skip(4).ToList(), true);
        }

        private static void Execute(TokenWriter objOut, string strSQL, List<string> Params, bool IsRpc)
        {
            byte DoneToken = IsRpc ? (byte)0xFF : (byte)0xFD;
            TokenWriter objResults = new TokenWriter();
            try
            {
                lock (objDbLock)
                {
                    using SqliteCommand objCmd = objDb.CreateCommand();
                    objCmd.CommandText = Rewrite(strSQL);
                    for (int i = 0; i + 1 < Params.Count; i += 2)
                    {
                        // Values are bound to SQLite as strings, never as numbers or dates.
                        objCmd.Parameters.AddWithValue(Params[i], (object)Params[i + 1] ?? DBNull.Value);
                    }
                    using (SqliteDataReader objReader = objCmd.ExecuteReader())
                    {
                        bool HasResults = false;
                        do
                        {
                            if (objReader.FieldCount > 0)
                            {
                                WriteResults(objResults, objReader, DoneToken);
                                HasResults = true;
                            }
                        }
                        while (objReader.NextResult());
                        if (!HasResults)
                        {
                            objResults.Done(DoneToken, 0x11, objReader.RecordsAffected);
                        }
                    }
                }
                objOut.Bytes(objResults.ToArray());
                if (IsRpc)
                {
                    objOut.Byte(0x79);
                    objOut.Int(0);
                    objOut.Done(0xFE, 0, 0);
                }
                else
                {
                    objOut.Done(0xFD, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0}\n  in: {1}", ex.Message, strSQL);
                // Every failure is reported as error 50000, severity 16, with SQLite's message,
                // unlike SQL Server, which reports its own error number for each failure.
                objOut.Error(ex.Message);
                objOut.Done(IsRpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
        }

        private static void WriteResults(TokenWriter objOut, SqliteDataReader objReader, byte DoneToken)
        {
            int Count = objReader.FieldCount;
            bool[] IsDate = new bool[Count];
            for (int i = 0; i < Count; i++)
            {
                IsDate[i] = objReader.GetDataTypeName(i).ToLowerInvariant().Contains("date");
            }
            List<object[]> Rows = new List<object[]>();
            while (objReader.Read())
            {
                object[] Row = new object[Count];
                objReader.GetValues(Row);
                Rows.Add(Row);
            }
            // D datetime, I bigint, F float, S nvarchar(max), as SQL Server would type SQLite's values
            char[] Types = new char[Count];
            for (int i = 0; i < Count; i++)
            {
                List<object> Values = Rows.ConvertAll(Row => Row[i]).FindAll(Value => !(Value is DBNull));
                // Column types come from the values actually returned, not from declared types as
                // in SQL Server. For example, an int column arrives as bigint, and a column with
                // only nulls or no rows arrives as nvarchar(max) unless its SQLite type name
                // contains date.
                Types[i] = IsDate[i] ? 'D' : Values.Count == 0 ? 'S' : Values.TrueForAll(Value => Value is long) ? 'I' : Values.TrueForAll(Value => Value is long || Value is double) ? 'F' : 'S';
            }
            objOut.Byte(0x81);
            objOut.UShort((ushort)Count);
            for (int i = 0; i < Count; i++)
            {
                objOut.Int(0);
                objOut.UShort(0x0001);
                switch (Types[i])
                {
                    case 'D':
                        objOut.Bytes(new byte[] { 0x6F, 8 });
                        break;
                    case 'I':
                        objOut.Bytes(new byte[] { 0x26, 8 });
                        break;
                    case 'F':
                        objOut.Bytes(new byte[] { 0x6D, 8 });
                        break;
                    default:
                        objOut.Bytes(new byte[] { 0xE7, 0xFF, 0xFF });
                        objOut.Bytes(Collation);
                        break;
                }
                string Name = objReader.GetName(i);
                objOut.BVarChar(Name.Length > 128 ? Name.Substring(0, 128) : Name);
            }
            foreach (object[] Row in Rows)
            {
                objOut.Byte(0xD1);
                for (int i = 0; i < Count; i++)
                {
                    object Value = Row[i];
                    if (Types[i] == 'S')
                    {
                        byte[] Text = Encoding.Unicode.GetBytes(Value is DBNull ? "" : Convert.ToString(Value, CultureInfo.InvariantCulture));
                        objOut.Long(Value is DBNull ? -1 : Text.Length);
                        if (Text.Length > 0)
                        {
                            objOut.Int(Text.Length);
                            objOut.Bytes(Text);
                        }
                        if (!(Value is DBNull))
                        {
                            objOut.Int(0);
                        }
                        continue;
                    }
                    objOut.Byte((byte)(Value is DBNull ? 0 : 8));
                    if (Value is DBNull)
                    {
                        continue;
                    }
                    if (Types[i] == 'D')
                    {
                        DateTime Date = DateTime.Parse(Convert.ToString(Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        objOut.Int((Date.Date - new DateTime(1900, 1, 1)).Days);
                        objOut.Int((int)Math.Round(Date.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    else if (Types[i] == 'I')
                    {
                        objOut.Long((long)Value);
                    }
                    else
                    {
                        objOut.Bytes(BitConverter.GetBytes(Convert.ToDouble(Value)));
                    }
                }
            }
            objOut.Done(DoneToken, 0x11, Rows.Count);
        }

        // Three-part names, isnull(), TOP n and + between strings, as SQLite takes them
        public static string Rewrite(string strSQL)
        {
            // Only these T-SQL forms are rewritten; any other T-SQL reaches SQLite unchanged and
            // fails there if SQLite lacks it.
            string[] Parts = Regex.Split(strSQL, "('(?:[^']|'')*')");
            for (int i = 0; i < Parts.Length; i += 2)
            {
                string Part = Regex.Replace(Parts[i], @"\[SocietyManagement\]\.\[dbo\]\.", "", RegexOptions.IgnoreCase);
                Part = Regex.Replace(Part, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
                if (i > 0)
                {
                    Part = Regex.Replace(Part, @"^\s*\+", " ||");
                }
                if (i < Parts.Length - 1)
                {
                    Part = Regex.Replace(Part, @"\+\s*$", "|| ");
                }
                Parts[i] = Part;
            }
            strSQL = string.Concat(Parts);
            Match objTop;
            while ((objTop = Regex.Match(strSQL, @"\bselect\s+top\s+(\d+)\s", RegexOptions.IgnoreCase)).Success)
            {
                // the select ends at the parenthesis that closes around it, or with the text
                int End = objTop.Index + objTop.Length;
                int Depth = 0;
                while (End < strSQL.Length && (Depth += strSQL[End] == '(' ? 1 : strSQL[End] == ')' ? -1 : 0) >= 0)
                {
                    End++;
                }
                strSQL = strSQL.Substring(0, objTop.Index) + "select " + strSQL.Substring(objTop.Index + objTop.Length, End - objTop.Index - objTop.Length) + " limit " + objTop.Groups[1].Value + strSQL.Substring(End);
            }
            return strSQL;
        }
    }

    public class TokenWriter
    {
        private MemoryStream objBuffer = new MemoryStream();

        public void Byte(byte Value)
        {
            objBuffer.WriteByte(Value);
        }

        public void Bytes(byte[] Value)
        {
            objBuffer.Write(Value, 0, Value.Length);
        }

        public void UShort(ushort Value)
        {
            Bytes(BitConverter.GetBytes(Value));
        }

        public void Int(int Value)
        {
            Bytes(BitConverter.GetBytes(Value));
        }

        public void Long(long Value)
        {
            Bytes(BitConverter.GetBytes(Value));
        }

        public void BVarChar(string Value)
        {
            Byte((byte)Value.Length);
            Bytes(Encoding.Unicode.GetBytes(Value));
        }

        public void EnvChange(byte Type, string NewValue, string OldValue)
        {
            Byte(0xE3);
            UShort((ushort)(3 + (NewValue.Length + OldValue.Length) * 2));
            Byte(Type);
            BVarChar(NewValue);
            BVarChar(OldValue);
        }

        public void Done(byte Token, ushort Status, long RowCount)
        {
            Byte(Token);
            UShort(Status);
            UShort(0);
            Long(RowCount);
        }

        public void Error(string Message)
        {
            string Server = "SqlServer";
            Byte(0xAA);
            UShort((ushort)(4 + 1 + 1 + 2 + Message.Length * 2 + 1 + Server.Length * 2 + 1 + 4));
            Int(50000);
            Byte(1);
            Byte(16);
            UShort((ushort)Message.Length);
            Bytes(Encoding.Unicode.GetBytes(Message));
            BVarChar(Server);
            Byte(0);
            Int(1);
        }

        public byte[] ToArray()
        {
            return objBuffer.ToArray();
        }

        // Sends the tokens as one reply message, split into packets of at most PacketSize bytes
        public void Send(NetworkStream objStream, int PacketSize)
        {
            byte[] Data = ToArray();
            int Offset = 0;
            byte PacketID = 1;
            do
            {
                int Length = Math.Min(PacketSize - 8, Data.Length - Offset);
                bool IsLast = Offset + Length == Data.Length;
                byte[] Header = { 0x04, (byte)(IsLast ? 0x01 : 0x00), (byte)((Length + 8) >> 8), (byte)(Length + 8), 0, 0, PacketID++, 0 };
                objStream.Write(Header, 0, 8);
                objStream.Write(Data, Offset, Length);
                Offset += Length;
            }
            while (Offset < Data.Length);
        }
    }
}
