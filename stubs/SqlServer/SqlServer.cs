// Stand-in for Microsoft SQL Server: answers SqlClient's plain SELECTs over TDS on 127.0.0.1 from
// the tables of a DataSet XML file. Usage: mono SqlServer.exe PORT DATA.xml
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Kingdee.ERP.BI.Stubs
{
    public class SqlServer
    {
        private static Regex _select = new Regex(@"^\s*select\s+(?:top\s+(\d+)\s+)?(\*|\w+(?:\s*,\s*\w+)*)\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static DataSet _data = new DataSet();

        public static void Main(string[] args)
        {
            _data.ReadXml(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + args[0]);
            while (true)
            {
                new Thread(Serve) { IsBackground = true }.Start(listener.AcceptTcpClient());
            }
        }

        private static void Serve(object client)
        {
            try
            {
                using (NetworkStream stream = ((TcpClient)client).GetStream())
                {
                    BinaryReader reader = new BinaryReader(stream);
                    MemoryStream message = new MemoryStream();
                    byte[] header;
                    while ((header = reader.ReadBytes(8)).Length == 8)
                    {
                        //一条消息可分为多个包，状态位0x01为最后一包
                        byte[] part = reader.ReadBytes((header[2] << 8 | header[3]) - 8);
                        message.Write(part, 0, part.Length);
                        if ((header[1] & 1) == 0)
                        {
                            continue;
                        }
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(reply, Encoding.Unicode);
                        byte[] payload = message.ToArray();
                        message.SetLength(0);
                        if (header[0] == 0x12)
                        {
                            //PRELOGIN: 不支持加密
                            writer.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 0, 0, 0, 0, 0, 0, 2 });
                        }
                        else if (header[0] == 0x10)
                        {
                            //LOGIN7: 任何登录都接受
                            writer.Write(new byte[] { 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 0x0F, 0, 7, 0xD0 });
                            Done(writer, 0, 0);
                        }
                        else if (header[0] == 0x01)
                        {
                            int headers = BitConverter.ToInt32(payload, 0);
                            Query(writer, Encoding.Unicode.GetString(payload, headers, payload.Length - headers));
                        }
                        // Other packet types get an empty final packet in this stub, where SQL
                        // Server answers each request with its own tokens.
                        Send(stream, reply.ToArray());
                    }
                }
            }
            catch (IOException)
            {
                //客户端断开
            }
        }

        private static void Query(BinaryWriter writer, string sql)
        {
            DataTable result;
            try
            {
                Match match = _select.Match(sql);
                // Only a SELECT of * or plain columns from one table, with optional TOP and WHERE,
                // is answered. Anything else, such as a join, an expression or a SELECT without
                // FROM, comes back as an error, unlike SQL Server, which runs it.
                DataTable table = match.Success ? _data.Tables[match.Groups[3].Value] : null;
                if (table == null)
                {
                    throw new Exception("Unknown statement or table: " + sql);
                }
                //where条件按DataTable.Select的表达式求值
                DataView view = new DataView(table, match.Groups[4].Value, "", DataViewRowState.CurrentRows);
                result = match.Groups[2].Value == "*" ? view.ToTable() : view.ToTable(false, Regex.Split(match.Groups[2].Value, @"\s*,\s*"));
                for (int i = result.Rows.Count - 1; match.Groups[1].Success && i >= int.Parse(match.Groups[1].Value); i--)
                {
                    result.Rows.RemoveAt(i);
                }
            }
            catch (Exception e)
            {
                //ERROR, class 16
                writer.Write((byte)0xAA);
                writer.Write((short)(14 + 2 * e.Message.Length));
                writer.Write(new byte[] { 0x50, 0xC3, 0, 0, 1, 16 });
                writer.Write((short)e.Message.Length);
                writer.Write(e.Message.ToCharArray());
                writer.Write(new byte[6]);
                Done(writer, 2, 0);
                return;
            }
            //COLMETADATA, 全部为NVARCHAR(4000)
            writer.Write((byte)0x81);
            writer.Write((short)result.Columns.Count);
            foreach (DataColumn column in result.Columns)
            {
                writer.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                writer.Write((byte)column.ColumnName.Length);
                writer.Write(column.ColumnName.ToCharArray());
            }
            foreach (DataRow row in result.Rows)
            {
                writer.Write((byte)0xD1);
                foreach (object value in row.ItemArray)
                {
                    string text = value.ToString();
                    // Every value, numbers and dates included, is sent as its ToString text,
                    // unlike SQL Server, which sends each column in its own type.
                    writer.Write((short)(value is DBNull ? -1 : 2 * text.Length));
                    writer.Write(text.ToCharArray());
                }
            }
            Done(writer, 0x10, result.Rows.Count);
        }

        private static void Done(BinaryWriter writer, short status, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((short)0xC1);
            writer.Write(count);
        }

        private static void Send(Stream stream, byte[] reply)
        {
            //每个包最多4096字节
            for (int offset = 0; offset == 0 || offset < reply.Length; offset += 4088)
            {
                int length = Math.Min(4088, reply.Length - offset);
                byte last = (byte)(offset + length >= reply.Length ? 1 : 0);
                stream.Write(new byte[] { 4, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(reply, offset, length);
            }
        }
    }
}
