// Stand-in for SQL Server: speaks the part of TDS 7.4 that the loader's SqlClient uses, over one connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    public class TdsSession
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case-insensitive, sort id 52 (code page 1252).
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        // The fixed-length types: the type of a nullable column and its data length, then the type of a NOT NULL one.
        private static readonly Dictionary<string, byte[]> FixedTypes = new Dictionary<string, byte[]>
        {
            { "int", new byte[] { 0x26, 4, 0x38 } }, { "bigint", new byte[] { 0x26, 8, 0x7F } }, { "bit", new byte[] { 0x68, 1, 0x32 } },
            { "float", new byte[] { 0x6D, 8, 0x3E } }, { "real", new byte[] { 0x6D, 4, 0x3B } }, { "datetime", new byte[] { 0x6F, 8, 0x3D } }
        };

        private readonly TcpClient Client;
        private readonly NetworkStream Stream;
        private int PacketSize = 4096;
        private byte PacketId;
        private Dictionary<string, Table> Database;

        public TdsSession(TcpClient Client)
        {
            this.Client = Client;
            this.Stream = Client.GetStream();
        }

        /// <summary>
        /// Answers each message of the client until it closes the connection.
        /// </summary>
        public void Run()
        {
            using (Client)
            {
                try
                {
                    byte Type;
                    byte[] Message;
                    while ((Message = Receive(out Type)) != null)
                    {
                        BinaryReader Reader = new BinaryReader(new MemoryStream(Message), Encoding.Unicode);
                        // Other message types, attention included, get no reply here, while SQL
                        // Server answers an attention with a DONE token carrying the attention
                        // bit.
                        switch (Type)
                        {
                            case 0x12:
                                Send(PreLogin());
                                break;
                            case 0x10:
                                Send(Login(Reader));
                                break;
                            case 0x01:
                                SkipHeaders(Reader);
                                Send(Respond(() => Engine.Execute(Database, Encoding.Unicode.GetString(Reader.ReadBytes(Message.Length)), null), false));
                                break;
                            case 0x03:
                                SkipHeaders(Reader);
                                Send(Respond(() => Rpc(Reader), true));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        #region Packets
        /// <summary>
        /// Reads the packets of one message and joins their data; null when the client has gone.
        /// </summary>
        private byte[] Receive(out byte Type)
        {
            MemoryStream Message = new MemoryStream();
            byte[] Header = new byte[8];
            Type = 0;
            do
            {
                if (!ReadFull(Header))
                {
                    return null;
                }
                Type = Header[0];
                byte[] Data = new byte[((Header[2] << 8) | Header[3]) - 8];
                if (!ReadFull(Data))
                {
                    return null;
                }
                Message.Write(Data, 0, Data.Length);
            }
            while ((Header[1] & 0x01) == 0);
            return Message.ToArray();
        }

        private bool ReadFull(byte[] Buffer)
        {
            int Read = 0;
            while (Read < Buffer.Length)
            {
                int n = Stream.Read(Buffer, Read, Buffer.Length - Read);
                if (n == 0)
                {
                    return false;
                }
                Read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends a tabular result, split into packets of the size agreed at login.
        /// </summary>
        private void Send(byte[] Message)
        {
            int Offset = 0;
            do
            {
                int Length = Math.Min(PacketSize - 8, Message.Length - Offset);
                bool Last = Offset + Length == Message.Length;
                // Bytes 4 and 5, the SPID, are always 0 here, where SQL Server puts the session's
                // process id.
                byte[] Header = { 0x04, (byte)(Last ? 1 : 0), (byte)((Length + 8) >> 8), (byte)(Length + 8), 0, 0, PacketId++, 0 };
                Stream.Write(Header, 0, 8);
                Stream.Write(Message, Offset, Length);
                Offset += Length;
            }
            while (Offset < Message.Length);
        }
        #endregion

        #region Login
        /// <summary>
        /// Version 15.0, no encryption, instance accepted, no MARS.
        /// </summary>
        private byte[] PreLogin()
        {
            return new byte[]
            {
                0x00, 0, 21, 0, 6,
                0x01, 0, 27, 0, 1,
                0x02, 0, 28, 0, 1,
                0x04, 0, 29, 0, 1,
                0xFF,
                15, 0, 0x07, 0xD0, 0, 0,
                0x02,
                0x00,
                0x00
            };
        }

        /// <summary>
        /// Any login passes. Opens the database that LOGIN7 names, and takes its packet size.
        /// </summary>
        private byte[] Login(BinaryReader Reader)
        {
            Reader.BaseStream.Position = 8;
            int RequestedSize = Reader.ReadInt32();
            Reader.BaseStream.Position = 68;
            int Offset = Reader.ReadUInt16();
            int Length = Reader.ReadUInt16();
            Reader.BaseStream.Position = Offset;
            string Name = Length == 0 ? "master" : new string(Reader.ReadChars(Length));
            Database = Engine.Open(Name);

            MemoryStream Ret = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Ret, Encoding.Unicode);
            Token(W, 0xE3, T => { T.Write((byte)1); WriteBVarChar(T, Name); WriteBVarChar(T, "master"); });
            Token(W, 0xE3, T => { T.Write((byte)7); T.Write((byte)5); T.Write(Collation); T.Write((byte)0); });
            Token(W, 0xAD, T => { T.Write((byte)1); T.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); WriteBVarChar(T, "SqlServer stand-in"); T.Write(new byte[] { 15, 0, 0x07, 0xD0 }); });
            Token(W, 0xE3, T => { T.Write((byte)4); WriteBVarChar(T, RequestedSize.ToString()); WriteBVarChar(T, PacketSize.ToString()); });
            WriteDone(W, 0xFD, 0, 0, 0);
            // The requested size is taken as is, with no check against the range of packet sizes
            // SQL Server accepts.
            PacketSize = RequestedSize;
            return Ret.ToArray();
        }
        #endregion

        #region Requests
        private static void SkipHeaders(BinaryReader Reader)
        {
            Reader.BaseStream.Position = Reader.ReadUInt32();
        }

        /// <summary>
        /// Runs an sp_executesql call: the statement, the parameter declarations, then the values.
        /// </summary>
        private Result Rpc(BinaryReader Reader)
        {
            ushort NameLength = Reader.ReadUInt16();
            string Procedure = NameLength == 0xFFFF ? Reader.ReadUInt16().ToString() : new string(Reader.ReadChars(NameLength));
            // Only a call by procedure id 10 runs; a call naming sp_executesql as a string gives
            // error 2812 here, while SQL Server runs it, as it does any other procedure.
            if (Procedure != "10")
            {
                throw new SqlError(2812, "Could not find stored procedure '" + Procedure + "'.");
            }
            Reader.ReadUInt16();
            List<object> Values = new List<object>();
            Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (Reader.BaseStream.Position < Reader.BaseStream.Length)
            {
                string Name = new string(Reader.ReadChars(Reader.ReadByte()));
                Reader.ReadByte();
                object Value = ReadValue(Reader);
                Values.Add(Value);
                // The declaration string, the second value, is read but never checked, so the
                // values need not match it; SQL Server checks each passed parameter against those
                // declarations.
                if (Values.Count > 2)
                {
                    Parameters[Name] = Value;
                }
            }
            return Engine.Execute(Database, (string)Values[0], Parameters);
        }

        /// <summary>
        /// Reads one parameter's TYPE_INFO and value; null stands for a NULL value.
        /// </summary>
        private static object ReadValue(BinaryReader Reader)
        {
            byte Type = Reader.ReadByte();
            switch (Type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    Reader.ReadByte();
                    byte Length = Reader.ReadByte();
                    if (Length == 0)
                    {
                        return null;
                    }
                    switch (Type)
                    {
                        case 0x26:
                            return Length == 8 ? Reader.ReadInt64() : Length == 4 ? Reader.ReadInt32() : Length == 2 ? Reader.ReadInt16() : (object)Reader.ReadByte();
                        case 0x68:
                            return Reader.ReadByte() != 0;
                        case 0x6D:
                            return Length == 8 ? Reader.ReadDouble() : (object)Reader.ReadSingle();
                        default:
                            int Days = Reader.ReadInt32();
                            return BaseDate.AddDays(Days).AddTicks((long)Math.Round(Reader.ReadUInt32() * (TimeSpan.TicksPerSecond / 300.0)));
                    }
                case 0xE7:
                case 0xA7:
                    ushort MaxLength = Reader.ReadUInt16();
                    Reader.ReadBytes(5);
                    byte[] Text = ReadBytes(Reader, MaxLength);
                    return Text == null ? null : (Type == 0xE7 ? Encoding.Unicode : Ansi).GetString(Text);
                case 0xA5:
                    return ReadBytes(Reader, Reader.ReadUInt16());
                default:
                    // Decimal, uniqueidentifier, date and every other type not listed fail with
                    // error 8016 here, though SQL Server accepts them as parameters.
                    throw new SqlError(8016, "The incoming TDS parameter type 0x" + Type.ToString("X2") + " is not supported.");
            }
        }

        /// <summary>
        /// A USHORT-length value, or a PLP one (in chunks) when the type's length is 0xFFFF.
        /// </summary>
        private static byte[] ReadBytes(BinaryReader Reader, ushort MaxLength)
        {
            if (MaxLength != 0xFFFF)
            {
                ushort Length = Reader.ReadUInt16();
                return Length == 0xFFFF ? null : Reader.ReadBytes(Length);
            }
            if (Reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream Value = new MemoryStream();
            uint Chunk;
            while ((Chunk = Reader.ReadUInt32()) != 0)
            {
                Value.Write(Reader.ReadBytes((int)Chunk), 0, (int)Chunk);
            }
            return Value.ToArray();
        }
        #endregion

        #region Responses
        /// <summary>
        /// Runs the statement and writes its result; a failure becomes an ERROR token. An RPC ends
        /// with DONEINPROC, RETURNSTATUS and DONEPROC, a batch with DONE.
        /// </summary>
        private byte[] Respond(Func<Result> Statement, bool IsRpc)
        {
            MemoryStream Ret = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Ret, Encoding.Unicode);
            try
            {
                Result R = Statement();
                if (R.Columns != null)
                {
                    WriteColumns(W, R.Columns);
                    foreach (object[] Row in R.Rows)
                    {
                        W.Write((byte)0xD1);
                        for (int i = 0; i < Row.Length; i++)
                        {
                            WriteValue(W, R.Columns[i], Row[i]);
                        }
                    }
                }
                WriteDone(W, (byte)(IsRpc ? 0xFF : 0xFD), (ushort)((IsRpc ? 0x01 : 0) | (R.Count >= 0 ? 0x10 : 0)), R.Command, R.Count);
                if (IsRpc)
                {
                    W.Write((byte)0x79);
                    W.Write(0);
                    WriteDone(W, 0xFE, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Ret.SetLength(0);
                SqlError Error = ex as SqlError;
                Token(W, 0xAA, T =>
                {
                    T.Write(Error == null ? 50000 : Error.Number);
                    // State 1 and class 16 are fixed here for every error, while SQL Server gives
                    // each error its own, for example class 15 for syntax error 102.
                    T.Write((byte)1);
                    T.Write((byte)16);
                    T.Write((ushort)ex.Message.Length);
                    T.Write(Encoding.Unicode.GetBytes(ex.Message));
                    WriteBVarChar(T, "SqlServer");
                    WriteBVarChar(T, "");
                    T.Write(1);
                });
                WriteDone(W, (byte)(IsRpc ? 0xFE : 0xFD), 0x02, 0, 0);
            }
            return Ret.ToArray();
        }

        private static void WriteColumns(BinaryWriter W, List<Column> Columns)
        {
            W.Write((byte)0x81);
            W.Write((ushort)Columns.Count);
            foreach (Column C in Columns)
            {
                W.Write(0);
                W.Write((ushort)((C.Nullable ? 0x01 : 0) | (C.Identity ? 0x10 : 0)));
                if (FixedTypes.ContainsKey(C.Type))
                {
                    W.Write(C.Nullable ? new byte[] { FixedTypes[C.Type][0], FixedTypes[C.Type][1] } : new byte[] { FixedTypes[C.Type][2] });
                }
                else if (C.Type == "varbinary")
                {
                    W.Write((byte)0xA5);
                    W.Write((ushort)(C.Size < 0 ? 0xFFFF : C.Size));
                }
                else
                {
                    W.Write((byte)(C.Type == "varchar" ? 0xA7 : 0xE7));
                    W.Write((ushort)(C.Size < 0 ? 0xFFFF : C.Type == "varchar" ? C.Size : C.Size * 2));
                    W.Write(Collation);
                }
                WriteBVarChar(W, C.Name);
            }
        }

        private static void WriteValue(BinaryWriter W, Column C, object Value)
        {
            byte[] Data = Value == null ? null : Bytes(C.Type, Value);
            if (FixedTypes.ContainsKey(C.Type))
            {
                if (C.Nullable)
                {
                    W.Write((byte)(Data == null ? 0 : Data.Length));
                }
            }
            else if (C.Size >= 0)
            {
                W.Write((ushort)(Data == null ? 0xFFFF : Data.Length));
            }
            else if (Data == null)
            {
                W.Write(ulong.MaxValue);
            }
            else
            {
                // PLP: the total length, the data as one chunk, then a chunk of length 0.
                W.Write((ulong)Data.Length);
                if (Data.Length > 0)
                {
                    W.Write(Data.Length);
                    W.Write(Data);
                }
                W.Write(0);
                return;
            }
            if (Data != null)
            {
                W.Write(Data);
            }
        }

        private static byte[] Bytes(string Type, object Value)
        {
            switch (Type)
            {
                case "int": return BitConverter.GetBytes((int)Value);
                case "bigint": return BitConverter.GetBytes((long)Value);
                case "bit": return new byte[] { (byte)((bool)Value ? 1 : 0) };
                case "float": return BitConverter.GetBytes((double)Value);
                case "real": return BitConverter.GetBytes((float)Value);
                case "datetime": return DateTimeBytes((DateTime)Value);
                case "varchar": return Ansi.GetBytes((string)Value);
                case "nvarchar": return Encoding.Unicode.GetBytes((string)Value);
                default: return (byte[])Value;
            }
        }

        /// <summary>
        /// Days since 1900-01-01, then three-hundredths of a second since midnight.
        /// </summary>
        private static byte[] DateTimeBytes(DateTime Value)
        {
            long Total = (long)Math.Round((Value - BaseDate).Ticks * 300.0 / TimeSpan.TicksPerSecond);
            byte[] Ret = new byte[8];
            BitConverter.GetBytes((int)(Total / (300L * 86400))).CopyTo(Ret, 0);
            BitConverter.GetBytes((uint)(Total % (300L * 86400))).CopyTo(Ret, 4);
            return Ret;
        }

        private static void WriteDone(BinaryWriter W, byte Token, ushort Status, ushort Command, long Count)
        {
            W.Write(Token);
            W.Write(Status);
            W.Write(Command);
            W.Write(Count < 0 ? 0 : Count);
        }

        private static void WriteBVarChar(BinaryWriter W, string Text)
        {
            W.Write((byte)Text.Length);
            W.Write(Encoding.Unicode.GetBytes(Text));
        }

        /// <summary>
        /// Writes a token whose body is preceded by its USHORT length.
        /// </summary>
        private static void Token(BinaryWriter W, byte Token, Action<BinaryWriter> Body)
        {
            MemoryStream Data = new MemoryStream();
            Body(new BinaryWriter(Data, Encoding.Unicode));
            W.Write(Token);
            W.Write((ushort)Data.Length);
            W.Write(Data.ToArray());
        }
        #endregion
    }
}
