/*
 * Keeps one shared non-modal wait form that Show creates or reuses and repaints at once, and that
 * Closed and Close check and end.
 */
using System;
using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    public class Wait
    {
        static frmWait WaitForm;
        public static void Show(string Title, string Message)
        {
            if (WaitForm == null)
            {
                WaitForm = new frmWait();
                // Clearing the field on close makes the next Show build a new form.
                WaitForm.FormClosed += new FormClosedEventHandler(OnClosed);
            }
            WaitForm.lbTitle.Text = Title;
            WaitForm.lbMessage.Text = Message;
            WaitForm.Show();
            // Update repaints at once, so the text appears even while the caller keeps the UI
            // thread busy.
            WaitForm.Update();
            
        }
        public static bool Closed
        {
            get
            {
                if (WaitForm != null)
                { return false; }
                return true;
            }
        }
        private static void OnClosed(object sender, EventArgs e)
        {
            WaitForm = null;
        }
        public static void Close()
        {
            if (WaitForm != null)
            {
                WaitForm.Close();
            }
        }

    }
}
