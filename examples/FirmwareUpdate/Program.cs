// Example: a program that updates a device's firmware with PRIRONOR.Tools.
//   FirmwareUpdate <port> <first.mot> <second.mot> [device type]
using System;
using System.IO;
using System.Windows.Forms;
using PRIRONOR.Tools;

namespace FirmwareUpdate
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Fewer than three arguments prints the usage and exits with 2, so a bad command line
            // can be told apart from exit code 1.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: FirmwareUpdate <port> <first.mot> <second.mot> [Terminal|Digicell|DigicellDirect|Base|Unknown]");
                return 2;
            }
            SimpleLoader.DeviceType deviceType = SimpleLoader.DeviceType.Terminal;
            // Enum.Parse ignores letter case here, so "digicell" works; an unknown name throws
            // instead of falling back to Terminal.
            if (args.Length > 3)
                deviceType = (SimpleLoader.DeviceType)Enum.Parse(typeof(SimpleLoader.DeviceType), args[3], true);

            // Declining the confirmation exits with 1 before any SimpleLoader is created.
            if (!Confirm.Show("Firmware update", string.Format("Update the device on {0} with {1} and {2}?", args[0], Path.GetFileName(args[1]), Path.GetFileName(args[2]))))
                return 1;

            bool done = new SimpleLoader(args[0], 115200).DoFirmwareUpdate(args[1], args[2], deviceType);
            string outcome = string.Format("Firmware update on {0} with {1} and {2} {3}.", args[0], Path.GetFileName(args[1]), Path.GetFileName(args[2]), done ? "succeeded" : "failed");
            // The outcome is logged whatever the result, before any window shows it.
            Log.Write(outcome);
            if (done)
                Prompt.Show(outcome, 0);
            else
                Prompt.ShowError("Firmware update", outcome);
            // Exit codes: 0 when the update succeeded, 1 when it failed or was declined.
            return done ? 0 : 1;
        }
    }
}
