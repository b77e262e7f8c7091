using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 下载进度窗口: SimpleLoader polls IsClosed to stop a download that the user closed.
    /// </summary>
    partial class frmDownload : Form
    {
        public bool IsClosed;

        public frmDownload()
        {
            InitializeComponent();
        }

        private void frmDownload_FormClosed(object sender, FormClosedEventArgs e)
        {
            IsClosed = true;
        }
    }
}
