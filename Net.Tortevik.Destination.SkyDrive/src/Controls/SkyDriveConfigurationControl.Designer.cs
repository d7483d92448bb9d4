namespace Net.Tortevik.Destination.SkyDrive.Controls
{
	partial class SkyDriveConfigurationControl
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
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.accountLabel = new System.Windows.Forms.Label();
			this.signInButton = new System.Windows.Forms.Button();
			this.pathLabel = new System.Windows.Forms.Label();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.cleanupConfigControl1 = new Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add(this.logoPictureBox, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.accountLabel, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.signInButton, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.pathLabel, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.pathTextBox, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.cleanupConfigControl1, 1, 3);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 4;
			// 
			// logoPictureBox
			// 
			this.logoPictureBox.Name = "logoPictureBox";
			this.logoPictureBox.Size = new System.Drawing.Size(100, 100);
			this.logoPictureBox.TabStop = false;
			// 
			// accountLabel
			// 
			this.accountLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.accountLabel.AutoSize = true;
			this.accountLabel.Name = "accountLabel";
			// 
			// signInButton
			// 
			this.signInButton.AutoSize = true;
			this.signInButton.Name = "signInButton";
			this.signInButton.TabIndex = 0;
			this.signInButton.Text = "Sign in...";
			this.signInButton.Click += new System.EventHandler(this.SignInButtonClick);
			// 
			// pathLabel and pathTextBox
			// 
			this.pathLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.pathLabel.AutoSize = true;
			this.pathLabel.Name = "pathLabel";
			this.pathLabel.Text = "Path:";
			this.pathTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.TabIndex = 1;
			// 
			// cleanupConfigControl1
			// 
			this.cleanupConfigControl1.KeepInfo = null;
			this.cleanupConfigControl1.Name = "cleanupConfigControl1";
			this.cleanupConfigControl1.Size = new System.Drawing.Size(300, 27);
			this.cleanupConfigControl1.TabIndex = 2;
			// 
			// SkyDriveConfigurationControl
			// 
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "SkyDriveConfigurationControl";
			this.Size = new System.Drawing.Size(420, 220);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.PictureBox logoPictureBox;
		private System.Windows.Forms.Label accountLabel;
		private System.Windows.Forms.Button signInButton;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.TextBox pathTextBox;
		private Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
	}
}
