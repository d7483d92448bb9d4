namespace Com.Tortevik.Destination.GoogleDrive
{
    partial class GoogleDriveConfigurationControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.accountLabel = new System.Windows.Forms.Label();
            this.userLabel = new System.Windows.Forms.Label();
            this.signInButton = new System.Windows.Forms.Button();
            this.authUriTextBox = new System.Windows.Forms.TextBox();
            this.pathLabel = new System.Windows.Forms.Label();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.maxFileSizeLabel = new System.Windows.Forms.Label();
            this.maxFileSizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.chunkSizeLabel = new System.Windows.Forms.Label();
            this.chunkSizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.traceLogCheckBox = new System.Windows.Forms.CheckBox();
            this.cleanupConfigControl1 = new Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxFileSizeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chunkSizeNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.accountLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.userLabel, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.signInButton, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.authUriTextBox, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.pathLabel, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.pathTextBox, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.maxFileSizeLabel, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.maxFileSizeNumericUpDown, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.chunkSizeLabel, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.chunkSizeNumericUpDown, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.traceLogCheckBox, 1, 5);
            this.tableLayoutPanel.Controls.Add(this.cleanupConfigControl1, 1, 6);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 7;
            // 
            // accountLabel
            // 
            this.accountLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.accountLabel.AutoSize = true;
            this.accountLabel.Name = "accountLabel";
            this.accountLabel.Text = "Account:";
            // 
            // userLabel
            // 
            this.userLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.userLabel.AutoSize = true;
            this.userLabel.Name = "userLabel";
            // 
            // signInButton
            // 
            this.signInButton.AutoSize = true;
            this.signInButton.Name = "signInButton";
            this.signInButton.TabIndex = 0;
            this.signInButton.Text = "Sign In...";
            this.signInButton.Click += new System.EventHandler(this.OnSignInButtonClick);
            // 
            // authUriTextBox
            // 
            this.authUriTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.authUriTextBox.Name = "authUriTextBox";
            this.authUriTextBox.ReadOnly = true;
            this.authUriTextBox.TabIndex = 1;
            // 
            // pathLabel
            // 
            this.pathLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pathLabel.AutoSize = true;
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Text = "Path:";
            // 
            // pathTextBox
            // 
            this.pathTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.TabIndex = 2;
            // 
            // maxFileSizeLabel
            // 
            this.maxFileSizeLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.maxFileSizeLabel.AutoSize = true;
            this.maxFileSizeLabel.Name = "maxFileSizeLabel";
            this.maxFileSizeLabel.Text = "Max file size (MB):";
            // 
            // maxFileSizeNumericUpDown
            // 
            this.maxFileSizeNumericUpDown.Maximum = new decimal(new int[] {1048576, 0, 0, 0});
            this.maxFileSizeNumericUpDown.Name = "maxFileSizeNumericUpDown";
            this.maxFileSizeNumericUpDown.TabIndex = 3;
            // 
            // chunkSizeLabel
            // 
            this.chunkSizeLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chunkSizeLabel.AutoSize = true;
            this.chunkSizeLabel.Name = "chunkSizeLabel";
            this.chunkSizeLabel.Text = "Chunk size (x 256 KB):";
            // 
            // chunkSizeNumericUpDown
            // 
            this.chunkSizeNumericUpDown.Maximum = new decimal(new int[] {1024, 0, 0, 0});
            this.chunkSizeNumericUpDown.Name = "chunkSizeNumericUpDown";
            this.chunkSizeNumericUpDown.TabIndex = 4;
            // 
            // traceLogCheckBox
            // 
            this.traceLogCheckBox.AutoSize = true;
            this.traceLogCheckBox.Name = "traceLogCheckBox";
            this.traceLogCheckBox.TabIndex = 5;
            this.traceLogCheckBox.Text = "Trace log";
            // 
            // cleanupConfigControl1
            // 
            this.cleanupConfigControl1.KeepInfo = null;
            this.cleanupConfigControl1.Name = "cleanupConfigControl1";
            this.cleanupConfigControl1.Size = new System.Drawing.Size(300, 27);
            this.cleanupConfigControl1.TabIndex = 6;
            // 
            // GoogleDriveConfigurationControl
            // 
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "GoogleDriveConfigurationControl";
            this.Size = new System.Drawing.Size(460, 260);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxFileSizeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chunkSizeNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Label accountLabel;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.Button signInButton;
        private System.Windows.Forms.TextBox authUriTextBox;
        private System.Windows.Forms.Label pathLabel;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Label maxFileSizeLabel;
        private System.Windows.Forms.NumericUpDown maxFileSizeNumericUpDown;
        private System.Windows.Forms.Label chunkSizeLabel;
        private System.Windows.Forms.NumericUpDown chunkSizeNumericUpDown;
        private System.Windows.Forms.CheckBox traceLogCheckBox;
        private Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
    }
}
