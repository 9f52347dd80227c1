/*
 * Reads the body of a message received from the client libraries, front to back, in the format
 * SendMsgBuffer writes: numbers little-endian; a string is a 16-bit length in bytes followed by
 * its bytes, UTF-8 for ReadString and GBK for ReadGBKString. Reading past the end throws.
 */
using System;
using System.Text;

namespace VellaTro.utility
{
    public class RecvMsgBuffer
    {
        private readonly byte[] m_data;
        private int m_pos = 0;

        static RecvMsgBuffer()
        {
            // GBK (code page 936) is not built into .NET; the provider adds it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public RecvMsgBuffer(byte[] data, int msgId)
        {
            m_data = data ?? new byte[0];
            MsgId = msgId;
        }

        public int MsgId { get; private set; }


        public short ReadShort()
        {
            return BitConverter.ToInt16(LittleEndian(Take(2)), 0);
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(LittleEndian(Take(4)), 0);
        }



        public string ReadString()
        {
            return ReadString(Encoding.UTF8);
        }

        public string ReadGBKString()
        {
            return ReadString(Encoding.GetEncoding("GBK"));
        }

        private string ReadString(Encoding encoding)
        {
            int len = (ushort)ReadShort();
            return encoding.GetString(Take(len));
        }

        private byte[] Take(int count)
        {
            if (count < 0 || m_pos + count > m_data.Length)
            {
                throw new IndexOutOfRangeException("消息数据不完整");
            }
            byte[] ret = new byte[count];
            Array.Copy(m_data, m_pos, ret, 0, count);
            m_pos += count;
            return ret;
        }

        private static byte[] LittleEndian(byte[] data)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }
    }
}
