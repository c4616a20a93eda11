// 替身（stand-in）：SQL Server 在此无法获取。本程序在 127.0.0.1:1433 上讲 SQL Server 的 TDS 协议，
// 只含项目的 SqlClient 用到的部分（PRELOGIN、LOGIN7、SQL 批处理、sp_executesql 的 RPC，不加密），
// 把每条语句原样交给 SQLite 数据库文件执行；结果列都以 nvarchar 返回。
// 用法：dotnet SqlServer.dll <数据库文件> <建表脚本>；数据库文件不存在时用建表脚本创建。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace GalviVio.Stubs
{
    public static class SqlServer
    {
        static string connectionString;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            bool create = !File.Exists(args[0]);
            connectionString = new SqliteConnectionStringBuilder { DataSource = args[0] }.ToString();
            if (create)
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();
                    SqliteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = File.ReadAllText(args[1]);
                    cmd.ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in: 127.0.0.1:1433 -> " + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        //一个连接：读请求消息，回复表格结果（包类型 0x04）
        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] body;
                while ((body = ReadMessage(stream, out type)) != null)
                {
                    MemoryStream tokens = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(tokens);
                    try
                    {
                        switch (type)
                        {
                            case 0x12://PRELOGIN：VERSION、ENCRYPTION(2 = 不支持加密)
                                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                                break;
                            case 0x10://LOGIN7：任何登录都接受；ENVCHANGE 告知默认排序规则（参数要用）
                                w.Write((byte)0xE3);
                                w.Write((ushort)(1 + 1 + Collation.Length + 1));
                                w.Write((byte)7);
                                w.Write((byte)Collation.Length);
                                w.Write(Collation);
                                w.Write((byte)0);
                                LoginAck(w);
                                Done(w, 0, 0, 0);
                                break;
                            case 0x01://SQL 批处理
                                Execute(w, Encoding.Unicode.GetString(body, HeadersLength(body), body.Length - HeadersLength(body)), new Dictionary<string, object>());
                                break;
                            case 0x03://RPC：sp_executesql
                                Rpc(w, body);
                                break;
                            default:
                                throw new NotSupportedException("不支持的请求类型 " + type);
                        }
                    }
                    catch (Exception e)
                    {
                        tokens.SetLength(0);
                        Error(w, e is SqliteException ? ((SqliteException)e).SqliteErrorCode : 50000, e.Message);
                        Done(w, 0x02, 0, 0);
                    }
                    Send(stream, tokens.ToArray());
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, data))
                {
                    return null;
                }
                message.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                try
                {
                    n = stream.Read(buffer, read, buffer.Length - read);
                }
                catch (IOException)
                {
                    return false;
                }
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }

        //按 4096 字节分包发送，最后一包标记 EOM
        static void Send(Stream stream, byte[] data)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int n = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + n == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
        }

        //TDS 7.2 以后请求以 ALL_HEADERS 开头，其首 4 字节是总长度
        static int HeadersLength(byte[] body)
        {
            return BitConverter.ToInt32(body, 0);
        }

        //sp_executesql（proc id 10）：@stmt、@params，其后是各参数；只支持 nvarchar/nchar 参数
        static void Rpc(BinaryWriter w, byte[] body)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(body));
            r.ReadBytes(HeadersLength(body));
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
            {
                throw new NotSupportedException("只支持 sp_executesql");
            }
            r.ReadUInt16();
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            while (r.BaseStream.Position < body.Length)
            {
                names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
                r.ReadByte();
                byte type = r.ReadByte();
                if (type != 0xE7 && type != 0xEF)
                {
                    throw new NotSupportedException("不支持的参数类型 " + type);
                }
                r.ReadBytes(2 + 5);
                ushort length = r.ReadUInt16();
                values.Add(length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length)));
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 2; i < names.Count; i++)
            {
                parameters[names[i]] = values[i];
            }
            Execute(w, (string)values[0], parameters);
        }

        //交给 SQLite 执行：有结果列时回复 COLMETADATA 与各 ROW，最后 DONE 带行数
        static void Execute(BinaryWriter w, string sql, Dictionary<string, object> parameters)
        {
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        Done(w, 0x10, 0, reader.RecordsAffected);
                        return;
                    }
                    w.Write((byte)0x81);
                    w.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.Write(0);
                        w.Write((ushort)0x0001);
                        w.Write((byte)0xE7);
                        w.Write((ushort)8000);
                        w.Write(Collation);
                        BVarChar(w, reader.GetName(i));
                    }
                    long rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.IsDBNull(i))
                            {
                                w.Write((ushort)0xFFFF);
                            }
                            else
                            {
                                byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                                w.Write((ushort)value.Length);
                                w.Write(value);
                            }
                        }
                    }
                    Done(w, 0x10, 0xC1, rows);
                }
            }
        }

        static void LoginAck(BinaryWriter w)
        {
            byte[] name = Encoding.Unicode.GetBytes("SQLite");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0, 0 });
        }

        static void Error(BinaryWriter w, int number, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(text);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
        }

        static void Done(BinaryWriter w, ushort status, ushort command, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
