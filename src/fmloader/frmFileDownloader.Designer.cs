namespace fmloader
{
    partial class frmFileDownloader
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.prgDownload = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // prgDownload
            // 
            this.prgDownload.AccessibleName = "Скачивание:";
            this.prgDownload.Location = new System.Drawing.Point(12, 12);
            this.prgDownload.Name = "prgDownload";
            this.prgDownload.Size = new System.Drawing.Size(268, 23);
            this.prgDownload.TabIndex = 0;
            // 
            // frmFileDownloader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 47);
            this.Controls.Add(this.prgDownload);
            this.KeyPreview = true;
            this.Name = "frmFileDownloader";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmFileDownloader_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmFileDownloader_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFileDownloader_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar prgDownload;
    }
}
