using System;
using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 信息提示窗口: only OK returns DialogResult.OK, and it can be pressed once Delay has passed.
    /// </summary>
    partial class frmPrompt : Form
    {
        /// <summary>
        /// Seconds that the OK button is held back after the window shows.
        /// </summary>
        public int Delay;

        public frmPrompt()
        {
            InitializeComponent();
        }

        private void frmPrompt_Load(object sender, EventArgs e)
        {
            btnOK.Enabled = false;
            tmDelay_Tick(sender, e);
        }

        private void tmDelay_Tick(object sender, EventArgs e)
        {
            if (Delay > 0)
            {
                btnOK.Text = string.Format("OK ({0})", Delay);
                Delay--;
                tmDelay.Start();
            }
            else
            {
                tmDelay.Stop();
                btnOK.Text = "OK";
                btnOK.Enabled = true;
            }
        }
    }
}
