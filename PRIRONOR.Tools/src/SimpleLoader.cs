/*
 * Drives firmware transfers to a serial-attached device and converts Motorola S-record files into
 * a block image for one of its two transfer modes. Download opens the port at 9600 bps and runs a
 * device-specific handshake. It then negotiates the working baud rate, reopens the port, and sends
 * a text file line by line, with each line answered by a status string. FastDownload instead sends
 * a binary file in XMODEM-1K style 1029-byte frames with CRC-16, at a fixed 115200 bps.
 * DoFirmwareUpdate chains the two: the first file goes through Download, while the second is split
 * into temporary per-block files, merged into a 1024-byte-aligned image and sent through
 * FastDownload. Both transfers create the _Serial port that the private helpers use, and close it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// Holds the port name, requested baud rate and file path given to the constructors; each
    /// transfer method creates and closes its own serial port.
    /// </summary>
    public class SimpleLoader
    {
        /// <summary>
        /// Chooses the handshake Download runs before the shared boot-loading steps; Base and
        /// Unknown run no handshake, and Base also skips the baud-rate request.
        /// </summary>
        public enum DeviceType
        {
            Terminal,
            Digicell,
            DigicellDirect,
            Base,
            Unknown
        }

        private string _ComPort;
        /// <summary>
        /// The rate Download asks the device for; a refused 115200 request lowers it to 57600, and
        /// the lower value stays for later calls on this instance.
        /// </summary>
        private int _BaudRate;
        /// <summary>
        /// Set by the first constructor or by DoFirmwareUpdate; Download reads it on every call.
        /// </summary>
        private string _DownloadFileName;
        /// <summary>
        /// Assigned a new SerialPort at the start of Download and FastDownload and closed in their
        /// finally blocks; the Connect methods and SendCommandReadResponse use it, so they work
        /// only between those points.
        /// </summary>
        private SerialPort _Serial;

        /// <summary>
        /// Clears pending input before sending, so the line read afterwards is a reply to this
        /// command rather than leftover output; returns the ReceiveLine result, with the received
        /// text in ReceiveBuf.
        /// </summary>
        private bool SendCommandReadResponse(string Command, out string ReceiveBuf, int Timeout)
        {
            SerialHelper.ClearInBuffer(_Serial);
            SerialHelper.Send(_Serial, Command);
            return SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, Timeout);
        }

        /// <summary>
        /// Same exchange with a 3000 ms reply timeout.
        /// </summary>
        private bool SendCommandReadResponse(string Command, out string ReceiveBuf)
        {
            return SendCommandReadResponse(Command, out ReceiveBuf, 3000);
        }

        /// <summary>
        /// Constructor for Download: the file set here is a text file sent one line per command.
        /// </summary>
        public SimpleLoader(string ComPort, int BaudRate, string DownloadFile)
        {
            _ComPort = ComPort;
            _BaudRate = BaudRate;
            _DownloadFileName = DownloadFile;
        }

        /// <summary>
        /// Wakes the device with a fixed command and waits for XP0000 A. It then sends XP3100 and
        /// keeps sending 0x07 until the reply contains XP3100 A. Returns false if the
        /// acknowledgement never comes or the wait window is closed.
        /// </summary>
        private bool ConnectDigicellDirect(string Message)
        {
            string ReceiveBuf;
            // The reply to this bare line ending is read and discarded.
            SendCommandReadResponse("\r\n", out ReceiveBuf);
            SerialHelper.Send(_Serial, "XP0000 4712\r\n");
            // Reads lines until one contains the acknowledgement; the loop also ends when a 1000
            // ms read fails, so the result is checked again below.
            while (SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 1000))
            {
                if (ReceiveBuf.IndexOf("XP0000 A") >= 0)
                    break;
            }				

            if (ReceiveBuf.IndexOf("XP0000 A") < 0)
                return false;

            Wait.Show("Downloading", Message);
            SerialHelper.Send(_Serial, "XP3100\r\n");
            // Input is cleared after XP3100 so the polling loop only looks at replies that follow
            // it.
            SerialHelper.ClearInBuffer(_Serial);
            // Sends a 0x07 byte about every 50 ms (the read timeout) and pumps the message loop so
            // the wait window stays responsive; closing it is the only way to leave without XP3100
            // A.
            while (true)
            {
                if (Wait.Closed)
                    return false;
                SerialHelper.Send(_Serial, (((char)0x07)).ToString());
                if (SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 50) && ReceiveBuf.IndexOf("XP3100 A") >= 0)
                    break;
                Application.DoEvents();
            }
            Wait.Close();
            return true;
        }

        /// <summary>
        /// Runs only the 0x07 polling loop shared with the other Connect methods, with no wake-up
        /// command before it.
        /// </summary>
        private bool ConnectTerminal(string Message)
        {
            string ReceiveBuf;
            Wait.Show("Downloading", Message);            
            SerialHelper.ClearInBuffer(_Serial);
            while (true)
            {
                if (Wait.Closed)
                    return false;
                SerialHelper.Send(_Serial, (((char)0x07)).ToString());
                if (SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 50) && ReceiveBuf.IndexOf("XP3100 A") >= 0)
                    break;
                Application.DoEvents();
            }
            Wait.Close();
            return true;
        }

        /// <summary>
        /// Three stages: poll with I4 until it is answered, switch the device with a DIGI command,
        /// drain the line, then run the 0x07 polling loop until XP3100 A arrives.
        /// </summary>
        private bool ConnectDigicell(string Message)
        {
            string ReceiveBuf;
            Wait.Show("Downloading", Message);
            // Each pass sends I4 and waits 100 ms for a reply containing I4 A; without one, only
            // closing the wait window ends the loop.
            while (true)
            {
                if (Wait.Closed)
                    return false;
                if (SendCommandReadResponse("I4\r\n", out ReceiveBuf, 100))
                {
                    if (ReceiveBuf.IndexOf("I4 A") >= 0)
                        break;
                }
                Application.DoEvents();
            }
            Wait.Close();

            // Tries DIGI 1 1 first; if the reply lacks DIGI A, one more line is read in case the
            // acknowledgement arrives late. DIGI 0 1 is then tried with the same extra read, and
            // the error is shown only if all four reads miss it.
            if (!SendCommandReadResponse("DIGI 1 1" + "\r\n", out ReceiveBuf) || ReceiveBuf.IndexOf("DIGI A") < 0)
            {
                SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 1000);
                if (ReceiveBuf.IndexOf("DIGI A") < 0 && (!SendCommandReadResponse("DIGI 0 1" + "\r\n", out ReceiveBuf) || ReceiveBuf.IndexOf("DIGI A") < 0))
                {
                    SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 1000);
                    if (ReceiveBuf.IndexOf("DIGI A") < 0)
                    {
                        Prompt.ShowError("Downloading", "Cann't communicate with digicell!");
                        return false;
                    }
                }
            }
            while (SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 1000)) ;
            Wait.Show("Downloading", "Connecting to digicell. If it doesn't respond too long, please close and retry.");
            SerialHelper.ClearInBuffer(_Serial);
            while (true)
            {
                if (Wait.Closed)
                    return false;
                SerialHelper.Send(_Serial, (((char)0x07)).ToString());
                if (SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 50) && ReceiveBuf.IndexOf("XP3100 A") >= 0)
                    break;
                Application.DoEvents();
            }
            Wait.Close();
            return true;
        }

        /// <summary>
        /// Returns true only after every step below has been acknowledged; a refusal, the erase
        /// deadline or a closed window returns false. Once the port is open, both the progress
        /// window and the port are closed on every exit.
        /// </summary>
        public bool Download(DeviceType deviceType, string Message)
        {
            if (!File.Exists(_DownloadFileName))
            {
                Prompt.ShowError("Downloading", string.Format("Cann't open file : {0}", _DownloadFileName));
                return false;
            }

            string ReceiveBuf;
            string[] downloadItems;
            int Index;
            // Spinner frames appended to the status text to show activity.
            string[] wheels = { "--", "\\", "|", "/" };

            try
            {
                _Serial = new SerialPort(_ComPort);
                // The handshake always runs at 9600 bps; the requested rate is applied only after
                // the device accepts it.
                _Serial.BaudRate = 9600;
                _Serial.DataBits = 8;
                _Serial.StopBits = StopBits.One;
                _Serial.Parity = Parity.None;
                _Serial.DtrEnable = true;
                _Serial.RtsEnable = true;
                _Serial.Open();
            }
            catch
            {
                Prompt.ShowError("Downloading", string.Format("Cann't open serial port : {0}", _ComPort));
                return false;
            }

            try
            {
                // Base and Unknown have no case here, so they go straight on with no handshake.
                switch (deviceType)
                {
                    case DeviceType.Terminal:
                        if (!ConnectTerminal(Message))
                            return false;
                        break;
                    case DeviceType.Digicell:
                        if (!ConnectDigicell(Message))
                            return false;
                        break;
                    case DeviceType.DigicellDirect:
                        if (!ConnectDigicellDirect(Message))
                            return false;
                        break;
                }
                // The whole file is read up front; each line becomes one command during the
                // transfer.
                downloadItems = File.ReadAllLines(_DownloadFileName);

                frmDownload frmDlg = new frmDownload();
                frmDlg.lbComPort.Text = string.Format("{0},{1}bps", _ComPort, _BaudRate);
                frmDlg.lbDownloadFile.Text = Path.GetFileName(_DownloadFileName);
                frmDlg.Show();
                try
                {
                    // Base skips the XP3104 request, but the port is still reopened at _BaudRate
                    // below.
                    if (deviceType != DeviceType.Base)
                    {
                        frmDlg.lbStatus.Text = "Setting baudrate......";
                        frmDlg.lbStatus.Refresh();
                        SendCommandReadResponse(string.Format("XP3104 {0}\r\n", _BaudRate), out ReceiveBuf);
                        if (ReceiveBuf.IndexOf("XP3104 A") < 0)
                        {
                            // Only 115200 has a fallback: after a 200 ms pause 57600 is tried, and
                            // _BaudRate keeps that value. Any other refused rate ends the
                            // download.
                            if (_BaudRate == 115200)
                            {
                                Thread.Sleep(200);
                                _BaudRate = 57600;
                                frmDlg.lbComPort.Text = string.Format("{0},{1}bps", _ComPort, _BaudRate);
                                SendCommandReadResponse(string.Format("XP3104 {0}\r\n", _BaudRate), out ReceiveBuf);
                                if (ReceiveBuf.IndexOf("XP3104 A") < 0)
                                {
                                    Prompt.ShowError("Downloading", string.Format("It doesn't support {0}bps!", _BaudRate));
                                    return false;
                                }
                            }
                            else
                            {
                                Prompt.ShowError("Downloading", string.Format("It doesn't support {0}bps!", _BaudRate));
                                return false;
                            }
                        }
                        // Pause before the port is reopened at the new rate.
                        Thread.Sleep(500);
                    }

                    try
                    {
                        // The port is closed, set to _BaudRate and reopened, because the device
                        // now expects that rate.
                        _Serial.Close();
                        _Serial.BaudRate = _BaudRate;
                        _Serial.DataBits = 8;
                        _Serial.StopBits = StopBits.One;
                        _Serial.Parity = Parity.None;
                        _Serial.Open();
                    }
                    catch
                    {
                        Prompt.ShowError("Downloading", string.Format("Cann't set baudrate : {0}", _BaudRate));
                        return false;
                    }

                    // XP3100 is sent again at the new rate and must be acknowledged before
                    // anything is erased.
                    SendCommandReadResponse("XP3100" + "\r\n", out ReceiveBuf);
                    if (ReceiveBuf.IndexOf("XP3100 A") < 0)
                    {
                        Prompt.ShowError("Downloading", "Activate Boot Monitor unsuccessfully! " + ReceiveBuf);
                        return false;
                    }

                    frmDlg.lbStatus.Text = "Deleting old software......";
                    frmDlg.lbStatus.Refresh();
                    // The first reply must contain XP3102 B; the erase then runs on the device and
                    // is reported by a later XP3102 A.
                    SendCommandReadResponse("XP3102 0" + "\r\n", out ReceiveBuf);
                    if (ReceiveBuf.IndexOf("XP3102 B") < 0)
                    {
                        Prompt.ShowError("Downloading", "Delete old software unsuccessfully!");
                        return false;
                    }
                    int i;
                    // The erase wait gives up five minutes from now.
                    DateTime TimeOut = DateTime.Now.AddMinutes(5);
                    
                    Index=0;
                    // Each pass waits up to 250 ms for a line, advances the spinner and pumps
                    // messages; closing the window or passing the deadline returns false.
                    while (true)
                    {
                        SerialHelper.ReceiveLine(_Serial, out ReceiveBuf, 250);
                        if (ReceiveBuf.IndexOf("XP3102 A") >= 0)
                            break;
                        frmDlg.lbStatus.Text = "Deleting old software......" + wheels[Index % wheels.Length];
                        Index++;
                        Application.DoEvents();
                        if (frmDlg.IsClosed || DateTime.Now > TimeOut)
                            return false;
                    }

                    frmDlg.lbStatus.Text = "Downloading software......";
                    // XP3103 C means the device is ready for the next line; the same reply is
                    // expected after each line of the file.
                    SendCommandReadResponse("XP3103 0" + "\r\n", out ReceiveBuf);
                    if (ReceiveBuf.IndexOf("XP3103 C") < 0)
                        return false;
                    frmDlg.progressBar.Minimum = 0;
                    frmDlg.progressBar.Maximum = downloadItems.Length;
                    frmDlg.progressBar.Value = 0;
                    // Each line is sent with a 1000 ms reply wait. XP3103 A ends the transfer
                    // early as complete, and a reply with neither marker aborts. Percentage
                    // example: with 200 lines, at i = 100 the label shows 100 * 100 / 200 = 50%.
                    for (i = 0; i < downloadItems.Length; i++)
                    {
                        if (frmDlg.IsClosed)
                            return false;
                        SendCommandReadResponse(downloadItems[i] + "\r\n", out ReceiveBuf, 1000);
                        if (ReceiveBuf.IndexOf("XP3103 A") >= 0)
                            break;
                        if (ReceiveBuf.IndexOf("XP3103 C") < 0)
                            return false;
                        frmDlg.progressBar.Value = i;
                        // The spinner frame is chosen by the current second, so it changes at most
                        // once per second.
                        frmDlg.lbStatus.Text = "Downloading software......" + (frmDlg.progressBar.Value * 100 / frmDlg.progressBar.Maximum).ToString() + "% " + wheels[DateTime.Now.Second % wheels.Length];
                        Application.DoEvents();
                    }
                    frmDlg.lbStatus.Text = "Downloading software......Completed!";
                    frmDlg.lbStatus.Refresh();
                    // Sent without waiting for a reply; the loop below then spends about one
                    // second (10 × 100 ms) pumping messages before the method returns and the port
                    // is closed.
                    SerialHelper.Send(_Serial, "XP0400\r\n");
                    for (i = 0; i < 10; i++)
                    {
                        Thread.Sleep(100);
                        Application.DoEvents();
                    }
                    return true;
                }
                finally
                {
                    frmDlg.Close();
                }
            }
            finally
            {
                _Serial.Close();
            }
        }

        /// <summary>
        /// Uses a default connection message.
        /// </summary>
        public bool Download(DeviceType deviceType)
        {
            return Download(deviceType, "Connecting to device，please wait...");
        }

        /// <summary>
        /// Sends a binary file over a port opened at a fixed 115200 bps, without using _BaudRate or
        /// _DownloadFileName. FileShowName is only the label shown in the progress window; null
        /// falls back to the file name.
        /// </summary>
        public bool FastDownload(string FileName, string FileShowName)
        {
            if (!File.Exists(FileName))
            {
                Prompt.ShowError("Downloading", string.Format("Cann't open file : {0}", FileName));
                return false;
            }
            byte[] binFile = File.ReadAllBytes(FileName);

            try
            {
                _Serial = new SerialPort(_ComPort);
                _Serial.BaudRate = 115200;
                _Serial.DataBits = 8;
                _Serial.StopBits = StopBits.One;
                _Serial.Parity = Parity.None;
                _Serial.DtrEnable = true;
                _Serial.RtsEnable = true;
                _Serial.Open();
            }
            catch
            {
                Prompt.ShowError("Downloading", string.Format("Cann't open serial port :{0}", _ComPort));
                return false;
            }

            if (FileShowName == null)
                FileShowName = Path.GetFileName(FileName);

            string recvstr;
            frmDownload frmDlg = new frmDownload();
            frmDlg.lbComPort.Text = string.Format("{0},115200bps", _ComPort);
            frmDlg.lbDownloadFile.Text = FileShowName;
            frmDlg.Show();
            frmDlg.lbStatus.Text = "Connecting to device......";
            frmDlg.progressBar.Minimum = 0;
            // One progress step per frame, with the +1 covering a partial last block. Example:
            // 2500 bytes gives a maximum of 3.
            frmDlg.progressBar.Maximum = binFile.Length / 1024 + 1;
            frmDlg.progressBar.Value = 0;
            string[] wheels = { "--", "\\", "|", "/" };
            try
            {
                // Waits for the receiver to send 'C' before the first frame, reading one character
                // with a 100 ms timeout per pass until it arrives or the window is closed.
                while (true)
                {
                    if (frmDlg.IsClosed)
                        return false;
                    if (SerialHelper.Receive(_Serial, 1, out recvstr, 100))
                    {
                        if (recvstr == "C")
                            break;
                    }
                    Application.DoEvents();
                }
                frmDlg.lbStatus.Text = "Downloading software......";
                // Frame layout: byte 0 is 0x02, byte 1 the block number and byte 2 its bitwise
                // complement. Bytes 3 to 1026 hold the data, and bytes 1027 and 1028 hold the CRC,
                // high byte first.
                byte[] send_bytes = new byte[1029];
                byte block_number = 0;
                ushort cal_crc = 0;
                int i;
                int k;
                int j = 0;
                do
                {
                    // Refilling with 0x1A on each pass pads a short last block, so bytes from the
                    // previous block never carry over into it.
                    for (k = 0; k < send_bytes.Length; k++)
                        send_bytes[k] = 0x1a;
                    // Block numbers start at 1 and, being a byte, wrap from 255 to 0.
                    block_number++;
                    send_bytes[0] = 0x02;
                    send_bytes[1] = block_number;
                    send_bytes[2] = (byte)~block_number;
                    // Copies the j-th 1024-byte slice, or only the remainder for the last one.
                    // Example: for a 2500-byte file, j = 2 copies 2500 - 2048 = 452 bytes and
                    // leaves 572 padding bytes.
                    Array.Copy(binFile, j * 1024, send_bytes, 3, ((j + 1) * 1024) > binFile.Length ? binFile.Length - j * 1024 : 1024);
                    cal_crc = 0;
                    for (i = 0; i < 1024; i++)
                    {
                        // CRC-16 with polynomial 0x1021, start value 0, most significant bit
                        // first, over all 1024 data bytes, the 0x1A padding included.
                        cal_crc = (ushort)(cal_crc ^ (send_bytes[3 + i] << 8));
                        for (k = 0; k < 8; k++)
                        {
                            if ((cal_crc & 0x8000) != 0)
                                cal_crc = (ushort)((cal_crc << 1) ^ 0x1021);
                            else
                                cal_crc <<= 1;
                        }
                    }
                    send_bytes[1027] = (byte)(cal_crc >> 8);
                    send_bytes[1028] = (byte)(cal_crc & 0x00ff);
                    SerialHelper.Send(_Serial, send_bytes);
                    // Reads one reply byte at a time. 0x15 resends the same frame and keeps
                    // waiting, 0x18 aborts, 0x06 moves to the next block, and any other byte is
                    // ignored. A failed read returns false.
                    while (true)
                    {
                        if (frmDlg.IsClosed)
                            return false;
                        if (!SerialHelper.Receive(_Serial, 1, out recvstr))
                            return false;
                        switch (Convert.ToByte(recvstr[0]))
                        {
                            case 0x15:
                                SerialHelper.Send(_Serial, send_bytes);
                                break;
                            case 0x18:
                                return false;
                        }
                        Application.DoEvents();
                        if (Convert.ToByte(recvstr[0]) == 0x06)
                            break;
                    }
                    if (frmDlg.IsClosed)
                        return false;
                    j++;
                    frmDlg.progressBar.Value = j;
                    frmDlg.lbStatus.Text = "Downloading software......" + (frmDlg.progressBar.Value * 100 / frmDlg.progressBar.Maximum).ToString() + "% " + wheels[DateTime.Now.Second % wheels.Length];
                    Application.DoEvents();
                } while ((j * 1024) < binFile.Length);
                frmDlg.lbStatus.Text = "Downloading software......Completed!";

                // After the last frame a single 0x04 byte is sent, and the result depends only on
                // whether the next byte is 0x06.
                SerialHelper.Send(_Serial, ((char)4).ToString(), 1);
                if (!SerialHelper.Receive(_Serial, 1, out recvstr))
                    return false;

                return (Convert.ToByte(recvstr[0]) == 0x06);
            }
            finally
            {
                // Window and port are closed on every path out of the transfer once the port is
                // open.
                frmDlg.Close();
                _Serial.Close();
            }
        }

        /// <summary>
        /// Constructor for DoFirmwareUpdate, which assigns the download file itself before each
        /// transfer.
        /// </summary>
        public SimpleLoader(string ComPort, int BaudRate)
        {
            _ComPort = ComPort;
            _BaudRate = BaudRate;
        }

        /// <summary>
        /// Uses the Terminal handshake for the first file.
        /// </summary>
        public bool DoFirmwareUpdate(string pathToFirstMotFile, string pathToSecondMotFile)
        {
            return DoFirmwareUpdate(pathToFirstMotFile, pathToSecondMotFile, DeviceType.Terminal);
        }

        /// <summary>
        /// Either path may be null or empty to skip that stage; if both are skipped the result is
        /// false. The first file goes through Download, and a failure there stops before the
        /// second. The second is converted to a temporary image and sent with FastDownload. Any
        /// exception in that stage is caught and shows up only as a false result, and the temporary
        /// image is deleted afterward.
        /// </summary>
        public bool DoFirmwareUpdate(string pathToFirstMotFile, string pathToSecondMotFile, DeviceType deviceType)
        {
            bool done = false;
            if (pathToFirstMotFile != null && pathToFirstMotFile.Length > 0)
            {
                this._DownloadFileName = pathToFirstMotFile;
                done = Download(deviceType);
                if (done == false)
                {
                    return false;
                }
            }
            if (pathToSecondMotFile != null && pathToSecondMotFile.Length > 0)
            {
                done = false;
                string tempBinPath = null;
                try
                {
                    // GetTempFileName creates an empty file; the converter overwrites it through
                    // FileMode.Create.
                    tempBinPath = Path.GetTempFileName();
                    ParseMotFileTo1KXB(tempBinPath, pathToSecondMotFile);
                    done = FastDownload(tempBinPath, Path.GetFileName(pathToSecondMotFile));
                }
                catch (Exception)
                {

                }
                finally
                {
                    if (tempBinPath != null)
                    {
                        try
                        {
                            // Delete failures are ignored so they cannot change the transfer
                            // result.
                            File.Delete(tempBinPath);
                        }
                        catch (Exception)
                        {

                        }
                        tempBinPath = null;
                    }
                }
            }
            return done;
        }

        /// <summary>
        /// parse a .mot format file to a .1kxb file
        /// </summary>
        /// <param name="sDstFilePathName">parsed result out</param>
        /// <param name="sSrcFilePathName">.mot file</param>
        private static void ParseMotFileTo1KXB(string sDstFilePathName, string sSrcFilePathName)
        {
            // Splits the S-record file into temporary per-block files and merges them into the
            // destination. The intermediate files are deleted in finally whether or not the merge
            // succeeded, and exceptions still reach the caller.
            string sFileTitle = null;
            string[] sDstFilePathNames = null;
            try
            {
                ParseMotFileToBins(ref sFileTitle, ref sDstFilePathNames, sSrcFilePathName);
                MergeBinFilesTo1KXB(sDstFilePathName, sDstFilePathNames, sFileTitle);
                return;
            }
            finally
            {
                if (sDstFilePathNames != null)
                {
                    foreach (string one in sDstFilePathNames)
                    {
                        try
                        {
                            File.Delete(one);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// parse one .mot format file to some .bin format files
        /// which are continuoused mem
        /// </summary>
        /// <param name="sFileTitle">parsed out, the title of the .mot file</param>
        /// <param name="sDstFilePathNames">parsed out, the continuous .bin files</param>
        /// <param name="sSrcFilePathName">parse source .mot file</param>
        private static void ParseMotFileToBins(ref string sFileTitle, ref string[] sDstFilePathNames, string sSrcFilePathName)
        {
            // Reads records in order and appends each data record to the current temporary file
            // while its address equals nEndAddress, the end of the previous record; a gap or jump
            // starts a new file. Example: 16 bytes at 0x1000 set nEndAddress to 0x1010, so a
            // record at 0x1010 is appended and one at 0x2000 opens a new file.
            FileStream fsSrc = null;
            FileStream fsDst = null;
            StreamReader srr = null;
            sFileTitle = "";
            sDstFilePathNames = null;
            try
            {
                fsSrc = new FileStream(sSrcFilePathName, FileMode.Open, FileAccess.Read);
                srr = new StreamReader(fsSrc);
                int nEndAddress = 0;
                string line;
                int nParseType = 0;
                int iLineNum = 0;
                int nAddressThisLine = 0;
                byte[] dataThisLine = null;
                bool bReadOver = false;
                // The loop stops at end of file or at the first S7, S8 or S9 termination record.
                do
                {
                    line = srr.ReadLine();
                    if (line == null)
                        break;

                    iLineNum++;
                    ParseMotLine(ref nParseType, ref nAddressThisLine, ref dataThisLine, iLineNum, line);
                    switch (nParseType)
                    {
                        case 0:
                            // An S0 header record supplies the title, which the merge step writes
                            // into the image header.
                            sFileTitle = dataThisLine == null ? "" : Encoding.ASCII.GetString(dataThisLine);
                            break;
                        case 1:
                        case 2:
                        case 3:
                            // new continuous mem block
                            if ((fsDst == null) || (nEndAddress != nAddressThisLine))
                            {
                                // open a new file to write
                                if (sDstFilePathNames == null)
                                    sDstFilePathNames = new string[1];
                                else
                                {
                                    // The array grows by one per block and stops at 128 blocks.
                                    // This keeps the merge step's four-byte length fields within
                                    // offsets 128 to 639 of its 1024-byte header.
                                    if (sDstFilePathNames.Length >= 128)
                                        throw new Exception("Too many un-continuous blocks, impossiable to convert it!");

                                    string[] sNewStringsSpare = sDstFilePathNames;
                                    sDstFilePathNames = new string[sNewStringsSpare.Length + 1];
                                    sNewStringsSpare.CopyTo(sDstFilePathNames, 0);
                                    sNewStringsSpare = null;
                                }
                                string tempFile = Path.GetTempFileName();
                                // The path is stored before the new stream opens, so the cleanup
                                // below can delete the file even if opening fails.
                                sDstFilePathNames[sDstFilePathNames.Length - 1] = tempFile;
                                // close cur writing file
                                if (fsDst != null)
                                    fsDst.Close();
                                // open new writing file
                                fsDst = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite);
                            }
                            // write file
                            fsDst.Write(dataThisLine, 0, dataThisLine.Length);
                            nEndAddress = nAddressThisLine + dataThisLine.Length;
                            break;

                        case 7:
                        case 8:
                        case 9:
                            bReadOver = true;
                            break;
                        default:
                            break;
                    }
                } while (!bReadOver);
                return;
            }
            catch (Exception ex)
            {
                // On failure the open writer is closed first so its file can be deleted, every
                // temporary file is removed, and the exception is thrown again.
                if (fsDst != null)
                {
                    fsDst.Close();
                    fsDst = null;
                }
                if (sDstFilePathNames != null)
                {
                    foreach (string one in sDstFilePathNames)
                    {
                        try
                        {
                            File.Delete(one);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                throw ex;
            }
            finally
            {
                if (srr != null)
                {
                    srr.Close();
                    srr = null;
                }
                if (fsSrc != null)
                {
                    fsSrc.Close();
                    fsSrc = null;
                }
                if (fsDst != null)
                {
                    fsDst.Close();
                    fsDst = null;
                }
            }
        }

        /// <summary>
        /// parse a line of .mot file
        /// </summary>
        /// <param name="type">parsed out, the record type</param>
        /// <param name="address">parsed out, the address</param>
        /// <param name="data">parsed out, the data of this line</param>
        /// <param name="nLine">input, 1-based index of this line</param>
        /// <param name="line">input, the string of this line</param>
        private static void ParseMotLine(ref int type, ref int address, ref byte[] data, int nLine, string line)
        {
            // Parses one S-record: 'S' (0x53), a type digit, a two-hex-digit count, then that many
            // bytes of address, data and checksum. An empty line makes line[0] throw, and a
            // non-digit type makes int.Parse throw.
            if (line[0] != 0x53)
                throw new Exception(string.Format("Unknow header character: [{0}]{1}", nLine, line));

            type = int.Parse(line[1].ToString());
            byte bLength = byte.Parse(line.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            // Length check example: an S1 line with count 0x13 (19) must be 19 * 2 + 4 = 42
            // characters long.
            if (line.Length != bLength * 2 + 2 + 2)
                throw new Exception(string.Format("Line length is not right: [{0}]{1}", nLine, line));

            byte bCheckSum = 0;
            // bytes holds the count byte itself at index 0, followed by the address, data and
            // checksum, so it is one longer than the count.
            byte[] bytes = new byte[bLength + 1];
            int i;
            for (i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(line.Substring(i * 2 + 2, 2), System.Globalization.NumberStyles.HexNumber);
                bCheckSum += bytes[i];
            }

            int nDataLength = 0;
            switch (type)
            {
                case 0:
                    // Data length is the array length minus the count byte, the address bytes and
                    // the checksum. For the S1 example, 20 - 1 - 2 - 1 = 16 data bytes.
                    nDataLength = bytes.Length - 1 - 2 - 1;
                    address = 0;
                    data = null;
                    if (nDataLength > 0)
                    {
                        data = new byte[nDataLength];
                        Array.Copy(bytes, 3, data, 0, nDataLength);
                    }
                    break;
                case 9:
                case 1:
                    nDataLength = bytes.Length - 1 - 2 - 1;
                    // Addresses are big-endian: S1 and S9 use two bytes, S2 and S8 three, and S3
                    // and S7 four.
                    address = bytes[1];
                    address = (address << 8) + bytes[2];
                    data = null;
                    if (nDataLength > 0)
                    {
                        data = new byte[nDataLength];
                        Array.Copy(bytes, 3, data, 0, nDataLength);
                    }
                    break;
                case 8:
                case 2:
                    nDataLength = bytes.Length - 1 - 3 - 1;
                    address = bytes[1];
                    address = (address << 8) + bytes[2];
                    address = (address << 8) + bytes[3];
                    data = null;
                    if (nDataLength > 0)
                    {
                        data = new byte[nDataLength];
                        Array.Copy(bytes, 4, data, 0, nDataLength);
                    }
                    break;
                case 7:
                case 3:
                    nDataLength = bytes.Length - 1 - 4 - 1;
                    address = bytes[1];
                    address = (address << 8) + bytes[2];
                    address = (address << 8) + bytes[3];
                    address = (address << 8) + bytes[4];

                    data = null;
                    if (nDataLength > 0)
                    {
                        data = new byte[nDataLength];
                        Array.Copy(bytes, 5, data, 0, nDataLength);
                    }
                    break;
                default:
                    // Any other type is split as if it had a two-byte address, with the address
                    // reported as 0.
                    nDataLength = bytes.Length - 1 - 2 - 1;
                    address = 0;
                    data = null;
                    if (nDataLength > 0)
                    {
                        data = new byte[nDataLength];
                        Array.Copy(bytes, 3, data, 0, nDataLength);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reverses the array in place by swapping mirrored pairs; the middle element of an
        /// odd-length array stays put.
        /// </summary>
        private static void ReverseBytesArray(ref byte[] arr)
        {
            for(int i=0;i<arr.Length/2;i++)
            {
                byte temp = arr[i];
                arr[i] = arr[arr.Length - i - 1];
                arr[arr.Length - i - 1] = temp;
            }
        }

        /// <summary>
        /// merge one or more continous bin files to one .1kxb format file
        /// </summary>
        /// <param name="sDstFilePathName">output, the result path+name</param>
        /// <param name="sSrcFilePathNames">input, source file array, continous</param>
        /// <param name="sFileTitle">input, the file title in the new file to parse</param>
        private static void MergeBinFilesTo1KXB(string sDstFilePathName, string[] sSrcFilePathNames, string sFileTitle)
        {
            // Writes a 1024-byte header, then each source file padded with 0xFF to a multiple of
            // 1024. The header holds the title as ASCII at offset 0, and each file's unpadded
            // length as a big-endian four-byte value at 128 + 4 * n.
            FileStream fsSrc = null;
            FileStream fsDst = null;
            
            int nTimes = 0;
            byte[] bytes = new byte[1024];
            // Cutting the title to 127 characters keeps it clear of the first length field at
            // offset 128.
            if (sFileTitle.Length > 127)
                sFileTitle = sFileTitle.Remove(127, sFileTitle.Length - 127);

            try
            {
                fsDst = new FileStream(sDstFilePathName, FileMode.Create, FileAccess.Write);
                long nReadCount;
                foreach (string one in sSrcFilePathNames)
                {
                    if (fsSrc != null)
                        fsSrc.Close();
                    fsSrc = new FileStream(one, FileMode.Open, FileAccess.Read);
                    // Example: a 1500-byte block gives the bytes DC 05 00 00 on a little-endian
                    // host, reversed to 00 00 05 DC.
                    byte[] bFileLength = BitConverter.GetBytes((int)fsSrc.Length);
                    if (BitConverter.IsLittleEndian)
                        ReverseBytesArray(ref bFileLength);

                    // write head
                    if (nTimes == 0)
                    {
                        // write title
                        Encoding.ASCII.GetBytes(sFileTitle).CopyTo(bytes, 0);
                        // write length
                        bFileLength.CopyTo(bytes, 128);
                        // The header is written with the first length already in place; the buffer
                        // starts zeroed, so unused header bytes are 0.
                        fsDst.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        // Later lengths are written into their header slots, then writing resumes
                        // at the end of the file.
                        fsDst.Seek(128 + 4 * nTimes, SeekOrigin.Begin);
                        fsDst.Write(bFileLength, 0, 4);
                        fsDst.Seek(0, SeekOrigin.End);
                    }
                    nTimes++;

                    // write files
                    do
                    {
                        // The buffer is reused after the header write, and a short read is padded
                        // with 0xFF to a full 1024 bytes. Example: the 1500-byte block is written
                        // as 1024 bytes, then 476 bytes plus 548 bytes of padding.
                        nReadCount = fsSrc.Read(bytes, 0, bytes.Length);
                        if (nReadCount == 0)
                            break;
                        if (nReadCount < bytes.Length)
                        {
                            while (nReadCount < bytes.Length)
                                bytes.SetValue((byte)0xff, nReadCount ++);
                        }
                        fsDst.Write(bytes, 0, bytes.Length);
                    } while (true);
                }
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fsSrc != null)
                {
                    fsSrc.Close();
                    fsSrc = null;
                }
                if (fsDst != null)
                {
                    fsDst.Close();
                    fsDst = null;
                }
            }
        }
    }
}
