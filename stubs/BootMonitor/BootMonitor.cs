// Stand-in for the device that SimpleLoader updates, which can't be had here: its boot monitor, on
// the far end of a serial pty pair. It answers the record stage's command lines, writes the record
// lines it received to records.mot in the folder given, then takes the frame stage's 1029-byte
// frames and writes their data to image.bin there. A frame whose CRC-16 over its 1024 data bytes
// does not match is answered 0x15, and the tenth such answer in a row is 0x18 instead.
//   BootMonitor <port> <folder> [--max-rate <rate>] [--frames] [--cancel]
// --max-rate: the highest rate that XP3104 accepts (115200); --frames: start at the frame stage;
// --cancel: answer the first frame with 0x18.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace BootMonitor
{
    static class Program
    {
        static SerialPort Port;
        static string Folder;
        static int MaxRate = 115200;
        static bool Cancel;

        static void Main(string[] args)
        {
            Port = new SerialPort(args[0]);
            Folder = args[1];
            bool frames = false;
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--max-rate")
                    MaxRate = int.Parse(args[++i]);
                else if (args[i] == "--frames")
                    frames = true;
                else if (args[i] == "--cancel")
                    Cancel = true;
            }
            Port.Open();
            Console.WriteLine("ready");
            if (!frames)
                Records();
            Frames();
        }

        static void Answer(string line)
        {
            Port.Write(line + "\r\n");
        }

        static void Answer(byte value)
        {
            Port.Write(new byte[] { value }, 0, 1);
        }

        /// <summary>
        /// The record stage: BEL and command lines until XP0400.
        /// </summary>
        static void Records()
        {
            List<string> records = null;
            bool recordsEnded = false;
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = Port.ReadByte();
                if (b == 0x07)
                    Answer("XP3100 A");
                if (b == 0x07 || b == '\r')
                    continue;
                if (b != '\n')
                {
                    line.Append((char)b);
                    continue;
                }
                string text = line.ToString();
                line.Clear();

                if (records != null && !recordsEnded)
                {
                    records.Add(text);
                    recordsEnded = text.StartsWith("S7") || text.StartsWith("S8") || text.StartsWith("S9");
                    Answer(recordsEnded ? "XP3103 A" : "XP3103 C");
                }
                else if (text == "XP0000 4712")
                    Answer("XP0000 A");
                else if (text == "I4")
                    Answer("I4 A");
                else if (text == "DIGI 1 1" || text == "DIGI 0 1")
                    Answer("DIGI A");
                else if (text.StartsWith("XP3104 "))
                    Answer(int.Parse(text.Substring(7)) <= MaxRate ? "XP3104 A" : "XP3104 E");
                else if (text == "XP3100")
                    Answer("XP3100 A");
                else if (text == "XP3102 0")
                {
                    Answer("XP3102 B");
                    Thread.Sleep(500);
                    Answer("XP3102 A");
                }
                else if (text == "XP3103 0")
                {
                    records = new List<string>();
                    Answer("XP3103 C");
                }
                else if (text == "XP0400")
                {
                    File.WriteAllLines(Path.Combine(Folder, "records.mot"), records);
                    return;
                }
            }
        }

        /// <summary>
        /// The frame stage: C about every 100 ms until a frame begins, then 0x06 for each frame whose
        /// CRC matches and for the end byte 0x04.
        /// </summary>
        static void Frames()
        {
            int b = 0;
            Port.ReadTimeout = 100;
            while (b != 0x02)
            {
                Port.Write("C");
                try
                {
                    b = Port.ReadByte();
                }
                catch (TimeoutException)
                {
                }
            }
            Port.ReadTimeout = SerialPort.InfiniteTimeout;

            MemoryStream image = new MemoryStream();
            byte[] frame = new byte[1028];
            int refused = 0;
            while (b != 0x04)
            {
                if (b == 0x02)
                {
                    for (int read = 0; read < frame.Length; )
                        read += Port.Read(frame, read, frame.Length - read);
                    if (Cancel)
                    {
                        Answer(0x18);
                        return;
                    }
                    if (Crc(frame) != (frame[1026] << 8 | frame[1027]))
                    {
                        if (++refused == 10)
                        {
                            Answer(0x18);
                            return;
                        }
                        Answer(0x15);
                    }
                    else
                    {
                        refused = 0;
                        image.Write(frame, 2, 1024);
                        Answer(0x06);
                    }
                }
                b = Port.ReadByte();
            }
            File.WriteAllBytes(Path.Combine(Folder, "image.bin"), image.ToArray());
            Answer(0x06);
        }

        /// <summary>
        /// CRC-16, polynomial 0x1021, start 0, of the frame's data bytes (after the block number and
        /// its complement).
        /// </summary>
        static int Crc(byte[] frame)
        {
            int crc = 0;
            for (int i = 2; i < 1026; i++)
            {
                crc ^= frame[i] << 8;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
            }
            return crc;
        }
    }
}
