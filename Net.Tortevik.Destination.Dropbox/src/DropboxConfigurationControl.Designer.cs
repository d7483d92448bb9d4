namespace Net.Tortevik.Destination.Dropbox {
  partial class DropboxConfigurationControl {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.authPanel = new System.Windows.Forms.TableLayoutPanel();
      this.statusPictureBox = new System.Windows.Forms.PictureBox();
      this.cleanupConfigControl1 = new Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl();
      this.tableLayoutPanel1.SuspendLayout();
      this.authPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.AutoSize = true;
      this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel1.Controls.Add(this.authPanel, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.cleanupConfigControl1, 0, 1);
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 2;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(317, 149);
      this.tableLayoutPanel1.TabIndex = 0;
      // 
      // authPanel
      // 
      this.authPanel.AutoSize = true;
      this.authPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.authPanel.ColumnCount = 2;
      this.authPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.authPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.authPanel.Controls.Add(this.statusPictureBox, 0, 0);
      this.authPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.authPanel.Location = new System.Drawing.Point(3, 3);
      this.authPanel.Name = "authPanel";
      this.authPanel.RowCount = 1;
      this.authPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.authPanel.Size = new System.Drawing.Size(311, 110);
      this.authPanel.TabIndex = 1;
      // 
      // statusPictureBox
      // 
      this.statusPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.statusPictureBox.Location = new System.Drawing.Point(12, 3);
      this.statusPictureBox.Margin = new System.Windows.Forms.Padding(12, 3, 12, 3);
      this.statusPictureBox.Name = "statusPictureBox";
      this.statusPictureBox.Size = new System.Drawing.Size(104, 104);
      this.statusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.statusPictureBox.TabIndex = 0;
      this.statusPictureBox.TabStop = false;
      // 
      // cleanupConfigControl1
      // 
      this.cleanupConfigControl1.KeepInfo = null;
      this.cleanupConfigControl1.Location = new System.Drawing.Point(39, 119);
      this.cleanupConfigControl1.Margin = new System.Windows.Forms.Padding(39, 3, 3, 3);
      this.cleanupConfigControl1.Name = "cleanupConfigControl1";
      this.cleanupConfigControl1.Size = new System.Drawing.Size(275, 27);
      this.cleanupConfigControl1.TabIndex = 0;
      // 
      // DropboxConfigurationControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "DropboxConfigurationControl";
      this.Size = new System.Drawing.Size(320, 152);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.authPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
    private System.Windows.Forms.TableLayoutPanel authPanel;
    private System.Windows.Forms.PictureBox statusPictureBox;
  }
}
