/*
 * Tests SimpleLoader over a serial line emulated with socat. When options are given,
 * BootMonitor.exe runs under mono on the far end and writes what it receives into the Device
 * folder. Record builds the input files as S-record lines, which are then compared with what the
 * far end writes to records.mot or image.bin. WinForms timers poll the loader's windows while the
 * blocking call runs. DialogTests.OnDialogs closes error prompts and reads their text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Tools;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace PRIRONOR.Tools.Tests
{
    /// <summary>
    /// A socat pty pair, with the device stand-in on its far end when options are given, in a
    /// folder of its own.
    /// </summary>
    sealed class Device : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder keeps each device's files apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly string Port;
        readonly List<Process> processes = new List<Process>();

        public Device(string options)
        {
            Directory.CreateDirectory(Folder);
            Port = Path.Combine(Folder, "A");
            Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}/B", Port, Folder));
            // socat creates the links asynchronously, so wait until both exist.
            while (!File.Exists(Port) || !File.Exists(Folder + "/B"))
                Thread.Sleep(20);
            if (options != null)
                Assert.Equal("ready", Start("mono", string.Format("{0} {1}/B {1} {2}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootMonitor.exe"), Folder, options)).StandardOutput.ReadLine());
        }

        Process Start(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            processes.Add(process);
            return process;
        }

        /// <summary>
        /// A file that the device writes, once it is there.
        /// </summary>
        public string Written(string name)
        {
            string path = Path.Combine(Folder, name);
            // Polls up to 100 times at 50 ms, then waits 100 ms more for writing to finish. The
            // path is returned even if the file never appears.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            Thread.Sleep(100);
            return path;
        }

        public string WriteMot(string name, params string[] records)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, records);
            return path;
        }

        public void Dispose()
        {
            foreach (Process process in processes)
                if (!process.HasExited)
                    process.Kill();
            Directory.Delete(Folder, true);
        }
    }

    public class LoaderTests
    {
        /// <summary>
        /// An S-record line with its count and checksum.
        /// </summary>
        static string Record(int type, int address, int addressLength, params byte[] data)
        {
            byte[] bytes = new byte[addressLength + data.Length + 2];
            // The count covers every byte after itself: address, data and checksum.
            bytes[0] = (byte)(bytes.Length - 1);
            for (int i = 0; i < addressLength; i++)
                bytes[addressLength - i] = (byte)(address >> (8 * i));
            data.CopyTo(bytes, addressLength + 1);
            // The checksum is the ones' complement of the sum's low byte. Record(9, 0x1000, 2)
            // sums 03 10 00 to 0x13, giving S9031000EC.
            bytes[bytes.Length - 1] = (byte)~bytes.Take(bytes.Length - 1).Sum(b => b);
            return "S" + type + BitConverter.ToString(bytes).Replace("-", "");
        }

        static byte[] Bytes(int count, byte value)
        {
            return Enumerable.Repeat(value, count).ToArray();
        }

        /// <summary>
        /// A header with two data bytes, two 16-byte data records at 0x1000 and 0x1010, then a
        /// terminator.
        /// </summary>
        static readonly string[] FirstMot = { Record(0, 0, 2, 0x46, 0x57), Record(1, 0x1000, 2, Bytes(16, 1)), Record(1, 0x1010, 2, Bytes(16, 2)), Record(9, 0x1000, 2) };

        static Timer Watch(Action action)
        {
            // Ticks every 20 ms on the UI thread while the loader's blocking call pumps messages.
            Timer timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) => action();
            timer.Start();
            return timer;
        }

        static string ErrorShown(Func<bool> call)
        {
            string shown = null;
            // Closes the first error prompt and keeps its message, and the call must then return
            // false.
            DialogTests.OnDialogs(f => { shown = ((frmPrompt)f).lbMessage.Text; return DialogTests.Close(f); });
            Assert.False(call());
            return shown;
        }

        [Theory]
        [InlineData(SimpleLoader.DeviceType.Terminal)]
        [InlineData(SimpleLoader.DeviceType.Digicell)]
        [InlineData(SimpleLoader.DeviceType.DigicellDirect)]
        [InlineData(SimpleLoader.DeviceType.Base)]
        [InlineData(SimpleLoader.DeviceType.Unknown)]
        public void DownloadSendsTheRecordLines(SimpleLoader.DeviceType deviceType)
        {
            using (Device device = new Device(""))
            {
                string mot = device.WriteMot("first.mot", FirstMot);
                string shown = null;
                int progress = 0;
                using (Watch(() =>
                {
                    frmDownload form = Application.OpenForms.OfType<frmDownload>().FirstOrDefault();
                    if (form != null)
                    {
                        shown = form.lbDownloadFile.Text + "|" + form.lbComPort.Text;
                        progress = Math.Max(progress, form.progressBar.Value);
                    }
                }))
                    Assert.True(new SimpleLoader(device.Port, 115200, mot).Download(deviceType));

                // Every device type receives the file's lines unchanged.
                Assert.Equal(FirstMot, File.ReadAllLines(device.Written("records.mot")));
                Assert.Equal("first.mot|" + device.Port + ",115200bps", shown);
                // The highest progress seen is the line count less two, here 2.
                Assert.Equal(FirstMot.Length - 2, progress);
            }
        }

        [Fact]
        public void A115200RefusalFallsBackOnceTo57600()
        {
            // This device refuses 115200, yet a download requested at 115200 still succeeds.
            using (Device device = new Device("--max-rate 57600"))
            {
                string mot = device.WriteMot("first.mot", FirstMot);
                Assert.True(new SimpleLoader(device.Port, 115200, mot).Download(SimpleLoader.DeviceType.Terminal));
                Assert.Equal(FirstMot, File.ReadAllLines(device.Written("records.mot")));
            }
            using (Device device = new Device("--max-rate 19200"))
            {
                string mot = device.WriteMot("first.mot", FirstMot);
                Assert.Equal("It doesn't support 57600bps!", ErrorShown(() => new SimpleLoader(device.Port, 57600, mot).Download(SimpleLoader.DeviceType.Terminal)));
            }
        }

        [Fact]
        public void FastDownloadSendsTheImageInFramesUnlessCancelled()
        {
            byte[] data = new byte[2500];
            new Random(7).NextBytes(data);
            using (Device device = new Device("--frames"))
            {
                string file = Path.Combine(device.Folder, "image.1kxb");
                File.WriteAllBytes(file, data);
                Assert.True(new SimpleLoader(device.Port, 9600).FastDownload(file, "image"));
                // The 2500 bytes are padded with 0x1A up to 3072, which is three 1024-byte blocks.
                Assert.Equal(data.Concat(Bytes(3072 - 2500, 0x1A)), File.ReadAllBytes(device.Written("image.bin")));
            }
            using (Device device = new Device("--frames --cancel"))
            {
                string file = Path.Combine(device.Folder, "image.1kxb");
                File.WriteAllBytes(file, data);
                // With --cancel the far end cancels, and FastDownload returns false.
                Assert.False(new SimpleLoader(device.Port, 9600).FastDownload(file, null));
            }
        }

        [Fact]
        public void FirmwareUpdateSendsRecordsThenTheBlockImage()
        {
            using (Device device = new Device(""))
            {
                string first = device.WriteMot("first.mot", FirstMot);
                string second = device.WriteMot("second.mot", Record(0, 0, 2, 0x54, 0x49), Record(1, 0x1000, 2, Bytes(16, 3)), Record(1, 0x1010, 2, Bytes(16, 4)),
                    Record(2, 0x20000, 3, Bytes(8, 5)), Record(8, 0x1000, 3));

                Assert.True(new SimpleLoader(device.Port, 115200).DoFirmwareUpdate(first, second));

                // The expected image starts with the header's two bytes. From 1024 come the 32
                // bytes at 0x1000 padded with 0xFF to 1024, then the 8 bytes at 0x20000 padded to
                // 1024 more.
                byte[] image = new byte[3072];
                image[0] = 0x54;
                image[1] = 0x49;
                image[131] = 32;
                image[135] = 8;
                Bytes(16, 3).Concat(Bytes(16, 4)).Concat(Bytes(992, 0xFF)).Concat(Bytes(8, 5)).Concat(Bytes(1016, 0xFF)).ToArray().CopyTo(image, 1024);
                Assert.Equal(FirstMot, File.ReadAllLines(device.Written("records.mot")));
                Assert.Equal(image, File.ReadAllBytes(device.Written("image.bin")));
            }
            using (Device device = new Device("--frames"))
            {
                string second = device.WriteMot("second.mot", Record(1, 0x1000, 2, Bytes(16, 3)), Record(9, 0x1000, 2));
                // With no first file only the image is sent. With no header record, bytes 0 and 1
                // stay zero, and one data block makes 2048 bytes.
                Assert.True(new SimpleLoader(device.Port, 115200).DoFirmwareUpdate(null, second));

                byte[] image = new byte[2048];
                image[131] = 16;
                Bytes(16, 3).Concat(Bytes(1008, 0xFF)).ToArray().CopyTo(image, 1024);
                Assert.Equal(image, File.ReadAllBytes(device.Written("image.bin")));
            }
        }

        [Fact]
        public void FailuresShowAnErrorOrEndWhenTheWaitIsClosed()
        {
            using (Device device = new Device(null))
            {
                string missing = Path.Combine(device.Folder, "missing.mot");
                // A missing file fails with this message, before the port is used.
                Assert.Equal("Cann't open file : " + missing, ErrorShown(() => new SimpleLoader(device.Port, 115200, missing).Download(SimpleLoader.DeviceType.Terminal)));
                string mot = device.WriteMot("first.mot", FirstMot);
                string port = Path.Combine(device.Folder, "none");
                Assert.Equal("Cann't open serial port : " + port, ErrorShown(() => new SimpleLoader(port, 115200, mot).Download(SimpleLoader.DeviceType.Terminal)));

                bool waited = false;
                // With nothing answering on B the loader shows the wait window, and closing it
                // ends the download with false.
                using (Watch(() =>
                {
                    frmWait form = Application.OpenForms.OfType<frmWait>().FirstOrDefault();
                    waited |= form != null;
                    if (form != null)
                        form.Close();
                }))
                    Assert.False(new SimpleLoader(device.Port, 115200, mot).Download(SimpleLoader.DeviceType.Terminal));
                Assert.True(waited);
            }
        }
    }
}
