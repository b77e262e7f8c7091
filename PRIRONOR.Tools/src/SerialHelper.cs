using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 串口收发: the sends and the timed receives that SimpleLoader uses. A received byte becomes
    /// one char of the same value.
    /// </summary>
    public static class SerialHelper
    {
        public static void ClearInBuffer(SerialPort port)
        {
            port.DiscardInBuffer();
        }

        public static void Send(SerialPort port, string text)
        {
            port.Write(text);
        }

        public static void Send(SerialPort port, byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Sends the first count characters of text.
        /// </summary>
        public static void Send(SerialPort port, string text, int count)
        {
            port.Write(text.ToCharArray(), 0, count);
        }

        /// <summary>
        /// True with the line, without CR and LF, when LF arrives in time. Otherwise false with what
        /// arrived so far, never null.
        /// </summary>
        public static bool ReceiveLine(SerialPort port, out string line, int timeoutMs)
        {
            StringBuilder sb = new StringBuilder();
            bool done = Receive(port, timeoutMs, b =>
            {
                if (b == '\n')
                    return true;
                if (b != '\r')
                    sb.Append((char)b);
                return false;
            });
            line = sb.ToString();
            return done;
        }

        /// <summary>
        /// True when count bytes arrive in time; data holds the bytes that arrived.
        /// </summary>
        public static bool Receive(SerialPort port, int count, out string data, int timeoutMs)
        {
            StringBuilder sb = new StringBuilder();
            bool done = Receive(port, timeoutMs, b =>
            {
                sb.Append((char)b);
                return sb.Length >= count;
            });
            data = sb.ToString();
            return done;
        }

        public static bool Receive(SerialPort port, int count, out string data)
        {
            return Receive(port, count, out data, 3000);
        }

        /// <summary>
        /// Hands each byte that arrives before the timeout to take until take returns true.
        /// </summary>
        private static bool Receive(SerialPort port, int timeoutMs, Func<int, bool> take)
        {
            DateTime timeOut = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < timeOut)
            {
                if (port.BytesToRead <= 0)
                {
                    Thread.Sleep(1);
                    continue;
                }
                if (take(port.ReadByte()))
                    return true;
            }
            return false;
        }
    }
}
