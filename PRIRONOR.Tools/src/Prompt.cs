/*
 * Shows modal prompt windows with an info or error icon, a message and optionally a picture. The
 * three Show overloads build and show a fresh form again and again until it closes with OK, so
 * closing it any other way brings it back. The text-only variant and ShowError hide the picture
 * and let the message fill the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <remarks>
    /// <para>文字信息提示窗口</para>
    /// <para>图片信息提示窗口</para>
    /// </remarks>
    public class Prompt
    {
        public static void Show(string strMessage, int intDelay)
        {
            frmPrompt f;
            do
            {
                f = new frmPrompt();
                f.picType.Image = Properties.Resources.I;
                f.Delay = intDelay; f.lbMessage.Text = strMessage;
                // Height 363 goes with the hidden picture to give the text-only layout, and
                // ShowError repeats the same settings.
                f.Height = 363;
                f.picMessage.Dock = DockStyle.None; f.picMessage.Visible = false;
                f.lbMessage.Dock = DockStyle.Fill;
            }
            while (f.ShowDialog() != DialogResult.OK) ;
        }

        public static void Show(string strMessage, string ImageFileName, int intDelay)
        {
            frmPrompt f = null;
            do
            {
                if (f != null)
                    f.picMessage.Image.Dispose();
                f = new frmPrompt();
                f.picType.Image = Properties.Resources.I;
                f.Delay = intDelay; f.lbMessage.Text = strMessage;
                // The file is loaded again on every reopen, after the previous load is released,
                // and FromFile throws if it is missing or not an image.
                f.picMessage.Image = System.Drawing.Image.FromFile(ImageFileName);
            }
            while (f.ShowDialog() != DialogResult.OK) ;
            // After OK, the last loaded image is released too, which frees the file it was read
            // from.
            f.picMessage.Image.Dispose();
        }

        public static void Show(string strMessage, System.Drawing.Bitmap Image, int intDelay)
        {
            frmPrompt f;
            do
            {
                f = new frmPrompt();
                f.picType.Image = Properties.Resources.I;
                f.Delay = intDelay; f.lbMessage.Text = strMessage;
                // The caller's bitmap is shown as it is and is never disposed here, so the caller
                // keeps owning it.
                f.picMessage.Image = Image;
            }
            while (f.ShowDialog() != DialogResult.OK) ;
        }

        public static void ShowError(string Title, string Message)
        {
            frmPrompt f = new frmPrompt();
            f.picType.Image = Properties.Resources.E;
            // Delay is 0 here, and the form is shown once with its result ignored, unlike the Show
            // overloads.
            f.Delay = 0;
            f.Text = Title; f.lbTitle.Text = f.Text;
            f.lbMessage.Text = Message;

            f.Height = 363;
            f.picMessage.Dock = DockStyle.None; f.picMessage.Visible = false;
            f.lbMessage.Dock = DockStyle.Fill;
            f.ShowDialog();
        }

    }
}
