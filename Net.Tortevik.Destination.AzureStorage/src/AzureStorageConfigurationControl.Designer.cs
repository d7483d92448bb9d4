namespace Net.Tortevik.Destination.AzureStorage
{
	partial class AzureStorageConfigurationControl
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
			this.accountNameLabel = new System.Windows.Forms.Label();
			this.accountNameTextBox = new System.Windows.Forms.TextBox();
			this.accessKeyLabel = new System.Windows.Forms.Label();
			this.accessKeyTextBox = new System.Windows.Forms.TextBox();
			this.containerNameLabel = new System.Windows.Forms.Label();
			this.containerNameTextBox = new System.Windows.Forms.TextBox();
			this.pathLabel = new System.Windows.Forms.Label();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.useHttpsCheckBox = new System.Windows.Forms.CheckBox();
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
			this.tableLayoutPanel.Controls.Add(this.accountNameLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.accountNameTextBox, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.accessKeyLabel, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.accessKeyTextBox, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.containerNameLabel, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.containerNameTextBox, 1, 3);
			this.tableLayoutPanel.Controls.Add(this.pathLabel, 0, 4);
			this.tableLayoutPanel.Controls.Add(this.pathTextBox, 1, 4);
			this.tableLayoutPanel.Controls.Add(this.useHttpsCheckBox, 1, 5);
			this.tableLayoutPanel.Controls.Add(this.cleanupConfigControl1, 1, 6);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 7;
			// 
			// logoPictureBox
			// 
			this.logoPictureBox.Name = "logoPictureBox";
			this.logoPictureBox.Size = new System.Drawing.Size(100, 100);
			this.logoPictureBox.TabStop = false;
			// 
			// labels and boxes
			// 
			this.accountNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.accountNameLabel.AutoSize = true;
			this.accountNameLabel.Name = "accountNameLabel";
			this.accountNameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.accountNameTextBox.Name = "accountNameTextBox";
			this.accountNameTextBox.TabIndex = 0;
			this.accessKeyLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.accessKeyLabel.AutoSize = true;
			this.accessKeyLabel.Name = "accessKeyLabel";
			this.accessKeyTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.accessKeyTextBox.Name = "accessKeyTextBox";
			this.accessKeyTextBox.UseSystemPasswordChar = true;
			this.accessKeyTextBox.TabIndex = 1;
			this.containerNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.containerNameLabel.AutoSize = true;
			this.containerNameLabel.Name = "containerNameLabel";
			this.containerNameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.containerNameTextBox.Name = "containerNameTextBox";
			this.containerNameTextBox.TabIndex = 2;
			this.pathLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.pathLabel.AutoSize = true;
			this.pathLabel.Name = "pathLabel";
			this.pathTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.TabIndex = 3;
			this.useHttpsCheckBox.AutoSize = true;
			this.useHttpsCheckBox.Name = "useHttpsCheckBox";
			this.useHttpsCheckBox.TabIndex = 4;
			// 
			// cleanupConfigControl1
			// 
			this.cleanupConfigControl1.KeepInfo = null;
			this.cleanupConfigControl1.Name = "cleanupConfigControl1";
			this.cleanupConfigControl1.Size = new System.Drawing.Size(300, 27);
			this.cleanupConfigControl1.TabIndex = 5;
			// 
			// AzureStorageConfigurationControl
			// 
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "AzureStorageConfigurationControl";
			this.Size = new System.Drawing.Size(420, 300);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.PictureBox logoPictureBox;
		private System.Windows.Forms.Label accountNameLabel;
		private System.Windows.Forms.TextBox accountNameTextBox;
		private System.Windows.Forms.Label accessKeyLabel;
		private System.Windows.Forms.TextBox accessKeyTextBox;
		private System.Windows.Forms.Label containerNameLabel;
		private System.Windows.Forms.TextBox containerNameTextBox;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.CheckBox useHttpsCheckBox;
		private Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
	}
}
