/*
 * Builds the body of a message for the client libraries (zfclientlib). The wire format, which
 * RecvMsgBuffer reads back: numbers little-endian (byte 1, short 2, int 4, long 8, double 8 bytes
 * IEEE 754); a string is a 16-bit length in bytes followed by its UTF-8 bytes, with no
 * terminator. Addr hands the written bytes to native code: they are copied into an unmanaged
 * block owned by the calling thread, which stays valid until the next Addr read on that thread,
 * so it cannot be freed under a native call even when the buffer object is collected meanwhile.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VellaTro.utility
{
    public class SendMsgBuffer
    {
        [ThreadStatic]
        private static IntPtr t_block;
        [ThreadStatic]
        private static int t_blockSize;

        private readonly byte[] m_data;
        private int m_size = 0;

        public SendMsgBuffer(int capacity)
        {
            m_data = new byte[Math.Max(0, capacity)];
        }

        /// <summary>
        /// Unmanaged copy of the written bytes (DataSize of them).
        /// </summary>
        public IntPtr Addr
        {
            get
            {
                if (t_block == IntPtr.Zero || t_blockSize < m_size)
                {
                    if (t_block != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(t_block);
                        t_block = IntPtr.Zero;
                    }
                    t_blockSize = Math.Max(m_size, 1);
                    t_block = Marshal.AllocHGlobal(t_blockSize);
                }
                Marshal.Copy(m_data, 0, t_block, m_size);
                return t_block;
            }
        }

        /// <summary>
        /// Number of bytes written so far.
        /// </summary>
        public int DataSize
        {
            get { return m_size; }
        }

        public void WriteByte(byte value)
        {
            WriteBytes(new byte[] { value });
        }

        public void WriteShort(short value)
        {
            WriteBytes(LittleEndian(BitConverter.GetBytes(value)));
        }

        public void WriteInt(int value)
        {
            WriteBytes(LittleEndian(BitConverter.GetBytes(value)));
        }

        public void WriteLong(long value)
        {
            WriteBytes(LittleEndian(BitConverter.GetBytes(value)));
        }

        public void WriteDouble(double value)
        {
            WriteBytes(LittleEndian(BitConverter.GetBytes(value)));
        }

        /// <summary>
        /// A null string is written as an empty one. Text longer than 32767 bytes does not fit
        /// the length field and throws.
        /// </summary>
        public void WriteString(string value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value ?? "");
            if (data.Length > short.MaxValue)
            {
                throw new ArgumentException("字符串过长", nameof(value));
            }
            WriteShort((short)data.Length);
            WriteBytes(data);
        }

        private void WriteBytes(byte[] data)
        {
            if (m_size + data.Length > m_data.Length)
            {
                throw new InvalidOperationException("消息缓冲区已满");
            }
            Array.Copy(data, 0, m_data, m_size, data.Length);
            m_size += data.Length;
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
