using System.Windows.Forms;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 确认窗口: Yes and No close it with DialogResult.Yes and No.
    /// </summary>
    partial class frmConfirm : Form
    {
        public frmConfirm()
        {
            InitializeComponent();
        }
    }
}
