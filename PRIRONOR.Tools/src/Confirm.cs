/*
 * Shows a modal confirmation form with a title and message, and returns true only when the user
 * answers Yes.
 */
using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    public class Confirm
    {
        public static bool Show(string Title, string Message)
        {
            frmConfirm f = new frmConfirm();

            f.lbTitle.Text = Title;
            f.lbMessage.Text = Message;
            f.Text = Title;
            if (f.ShowDialog() == DialogResult.Yes)
            { return true; }
            else
            { return false; }
        }
    }
}
