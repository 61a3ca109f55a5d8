namespace fmloader
{
    partial class frmMain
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
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.lstTree = new System.Windows.Forms.TreeView();
            this.saveFile = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // txtDescription
            // 
            this.txtDescription.AccessibleName = "Описание:";
            this.txtDescription.Location = new System.Drawing.Point(0, 0);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(300, 300);
            this.txtDescription.TabIndex = 2;
            this.txtDescription.Visible = false;
            this.txtDescription.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDescription_KeyDown);
            // 
            // lstTree
            // 
            this.lstTree.Location = new System.Drawing.Point(0, 0);
            this.lstTree.Name = "lstTree";
            this.lstTree.Size = new System.Drawing.Size(121, 97);
            this.lstTree.TabIndex = 3;
            this.lstTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstTree_KeyDown);
            // 
            // saveFile
            // 
            this.saveFile.CheckPathExists = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.lstTree);
            this.Controls.Add(this.txtDescription);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.TreeView lstTree;
        private System.Windows.Forms.SaveFileDialog saveFile;
    }
}
