using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 等待窗口: shown modeless by Wait; closing it is how the user aborts the wait.
    /// </summary>
    partial class frmWait : Form
    {
        public frmWait()
        {
            InitializeComponent();
        }
    }
}
