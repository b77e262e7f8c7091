namespace PRIRONOR.Tools
{
    partial class frmDownload
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picDownload = new System.Windows.Forms.PictureBox();
            this.lbComPort = new System.Windows.Forms.Label();
            this.lbDownloadFile = new System.Windows.Forms.Label();
            this.lbStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.picDownload)).BeginInit();
            this.SuspendLayout();
            // 
            // picDownload
            // 
            this.picDownload.Image = global::PRIRONOR.Tools.Properties.Resources.download;
            this.picDownload.Location = new System.Drawing.Point(12, 12);
            this.picDownload.Name = "picDownload";
            this.picDownload.Size = new System.Drawing.Size(48, 48);
            this.picDownload.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDownload.TabIndex = 0;
            this.picDownload.TabStop = false;
            // 
            // lbComPort
            // 
            this.lbComPort.Location = new System.Drawing.Point(72, 12);
            this.lbComPort.Name = "lbComPort";
            this.lbComPort.Size = new System.Drawing.Size(300, 20);
            this.lbComPort.TabIndex = 1;
            // 
            // lbDownloadFile
            // 
            this.lbDownloadFile.Location = new System.Drawing.Point(72, 38);
            this.lbDownloadFile.Name = "lbDownloadFile";
            this.lbDownloadFile.Size = new System.Drawing.Size(300, 20);
            this.lbDownloadFile.TabIndex = 2;
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(12, 72);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(360, 20);
            this.lbStatus.TabIndex = 3;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 98);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.TabIndex = 4;
            // 
            // frmDownload
            // 
            this.ClientSize = new System.Drawing.Size(384, 133);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.lbDownloadFile);
            this.Controls.Add(this.lbComPort);
            this.Controls.Add(this.picDownload);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDownload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Downloading";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmDownload_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.picDownload)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picDownload;
        internal System.Windows.Forms.Label lbComPort;
        internal System.Windows.Forms.Label lbDownloadFile;
        internal System.Windows.Forms.Label lbStatus;
        internal System.Windows.Forms.ProgressBar progressBar;
    }
}
