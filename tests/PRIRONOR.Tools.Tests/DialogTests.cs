/*
 * Tests the PRIRONOR.Tools dialogs and log writer by letting each call open its real window while
 * a timer answers it. Modal calls block in their own message loop, where the timer still ticks, so
 * OnDialogs must be set up before the call. Tests in this assembly run one at a time, so only one
 * test's windows are open at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRONOR.Tools.Tests
{
    /// <summary>
    /// Drives the real dialogs under Xvfb: a WinForms timer finds each dialog that opens and acts
    /// on it as a user would.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Runs each step on the next dialog that shows, again on later ticks until it returns true.
        /// </summary>
        internal static void OnDialogs(params Func<Form, bool>[] steps)
        {
            int step = 0;
            Form last = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The most recently opened visible modal form is taken as the current dialog.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                // Skipping the form the previous step handled keeps the next step off a dialog
                // that is still closing. A step returning false is retried on the next tick.
                if (form == null || form == last || !steps[step](form))
                    return;
                last = form;
                // Once the last step is done the timer is disposed, and later dialogs are left
                // alone.
                if (++step == steps.Length)
                    timer.Dispose();
            };
            timer.Start();
        }

        internal static bool Press(IButtonControl button)
        {
            // A disabled button counts as not done yet, so the step is retried.
            if (!((Button)button).Enabled)
                return false;
            button.PerformClick();
            return true;
        }

        internal static bool Close(Form form)
        {
            form.Close();
            return true;
        }

        [Fact]
        public void ConfirmIsTrueOnlyForYes()
        {
            string shown = null;
            OnDialogs(f => { shown = ((frmConfirm)f).lbTitle.Text + "|" + ((frmConfirm)f).lbMessage.Text; return Press(f.AcceptButton); });
            Assert.True(Confirm.Show("Update", "Go on?"));
            Assert.Equal("Update|Go on?", shown);

            OnDialogs(f => Press(f.CancelButton));
            Assert.False(Confirm.Show("Update", "Go on?"));
            OnDialogs(Close);
            // Closing the window counts as No.
            Assert.False(Confirm.Show("Update", "Go on?"));
        }

        [Fact]
        public void PromptComesBackUntilOKWhichWaitsForTheDelay()
        {
            bool heldBack = false;
            frmPrompt seen = null;
            // Closing brings the prompt back, and the second step handles the reopened window. OK
            // starts disabled for the delay, so Press is retried until it is enabled.
            OnDialogs(Close, f =>
            {
                seen = (frmPrompt)f;
                heldBack |= !((Button)f.AcceptButton).Enabled;
                return Press(f.AcceptButton);
            });
            Prompt.Show("Done", 1);

            Assert.True(heldBack);
            Assert.Equal("Done", seen.lbMessage.Text);
            Assert.False(seen.picMessage.Visible);
            // With no picture the box is hidden and the type icon is Resources.I, compared by one
            // pixel.
            Assert.Equal(Properties.Resources.I.GetPixel(0, 0), ((Bitmap)seen.picType.Image).GetPixel(0, 0));
        }

        [Fact]
        public void PromptShowsTheGivenPicture()
        {
            Bitmap bitmap = new Bitmap(4, 4);
            string file = Path.GetTempFileName();
            bitmap.Save(file);
            Size fromFile = Size.Empty;
            Image given = null;
            OnDialogs(f => { fromFile = ((frmPrompt)f).picMessage.Image.Size; return Press(f.AcceptButton); },
                      f => { given = ((frmPrompt)f).picMessage.Image; return Press(f.AcceptButton); });

            // A delay of 0 enables OK at once. A file path is loaded into an image, while a given
            // Bitmap is shown as that same instance.
            Prompt.Show("File", file, 0);
            Prompt.Show("Bitmap", bitmap, 0);

            Assert.Equal(new Size(4, 4), fromFile);
            Assert.Same(bitmap, given);
        }

        [Fact]
        public void ShowErrorShowsOnceWithTheErrorIcon()
        {
            frmPrompt seen = null;
            // There is one step only, so ShowError must not reopen after closing or it would never
            // return.
            OnDialogs(f => { seen = (frmPrompt)f; return Close(f); });
            Prompt.ShowError("Downloading", "Failed");

            Assert.Equal("Downloading", seen.lbTitle.Text);
            Assert.Equal("Failed", seen.lbMessage.Text);
            Assert.Equal(Properties.Resources.E.GetPixel(0, 0), ((Bitmap)seen.picType.Image).GetPixel(0, 0));
        }

        [Fact]
        public void WaitShowsOneWindowUntilItIsClosed()
        {
            // Wait.Show is not modal. A second call reuses the open window and replaces its
            // message.
            Wait.Show("Connecting", "First");
            Wait.Show("Connecting", "Second");
            frmWait first = Application.OpenForms.OfType<frmWait>().Single();
            Assert.Equal("Second", first.lbMessage.Text);
            Assert.False(Wait.Closed);
            Wait.Close();
            Assert.True(Wait.Closed);

            Wait.Show("Connecting", "Again");
            frmWait again = Application.OpenForms.OfType<frmWait>().Single();
            Assert.NotSame(first, again);
            // Closing the window directly also sets Closed.
            again.Close();
            Assert.True(Wait.Closed);
        }

        [Fact]
        public void LogAppendsDatedLinesToTodaysFile()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            // Removing the folder first leaves only the two lines written here.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            Log.Write("first");
            Log.Write("second");

            string[] lines = File.ReadAllLines(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Equal(2, lines.Length);
            // Each line holds the local time as yyyy-MM-dd HH:mm:ss, a space, then the text.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d second$", lines[1]);
        }
    }
}
