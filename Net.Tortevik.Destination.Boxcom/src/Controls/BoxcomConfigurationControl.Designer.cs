namespace Net.Tortevik.Destination.Boxcom.Controls {
    partial class BoxcomConfigurationControl {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
        private System.Windows.Forms.TableLayoutPanel configurationTablePanel;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.LinkLabel advancedSettingsLinkLabel;
        private System.Windows.Forms.GroupBox advancedSettingsGroupBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private Net.Tortevik.Destination.CommonControls.Components.SpecialNumericUpDown maxFileSizeNumericUpDown;
        private System.Windows.Forms.Label label2;

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cleanupConfigControl1 = new Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl();
            this.configurationTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.advancedSettingsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.advancedSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.maxFileSizeNumericUpDown = new Net.Tortevik.Destination.CommonControls.Components.SpecialNumericUpDown( this.components );
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.configurationTablePanel.SuspendLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.logoPictureBox ) ).BeginInit();
            this.advancedSettingsGroupBox.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.maxFileSizeNumericUpDown ) ).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            this.tableLayoutPanel1.Controls.Add( this.cleanupConfigControl1, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.configurationTablePanel, 0, 0 );
            this.tableLayoutPanel1.Controls.Add( this.advancedSettingsLinkLabel, 0, 2 );
            this.tableLayoutPanel1.Controls.Add( this.advancedSettingsGroupBox, 0, 3 );
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.Size = new System.Drawing.Size( 296, 225 );
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // cleanupConfigControl1
            // 
            this.cleanupConfigControl1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.cleanupConfigControl1.KeepInfo = null;
            this.cleanupConfigControl1.Location = new System.Drawing.Point( 3, 116 );
            this.cleanupConfigControl1.Margin = new System.Windows.Forms.Padding( 3, 3, 33, 3 );
            this.cleanupConfigControl1.Name = "cleanupConfigControl1";
            this.cleanupConfigControl1.Size = new System.Drawing.Size( 260, 27 );
            this.cleanupConfigControl1.TabIndex = 1;
            // 
            // configurationTablePanel
            // 
            this.configurationTablePanel.AutoSize = true;
            this.configurationTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.configurationTablePanel.ColumnCount = 2;
            this.configurationTablePanel.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            this.configurationTablePanel.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            this.configurationTablePanel.Controls.Add( this.logoPictureBox, 0, 0 );
            this.configurationTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configurationTablePanel.Location = new System.Drawing.Point( 3, 3 );
            this.configurationTablePanel.Name = "configurationTablePanel";
            this.configurationTablePanel.RowCount = 1;
            this.configurationTablePanel.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.configurationTablePanel.Size = new System.Drawing.Size( 290, 107 );
            this.configurationTablePanel.TabIndex = 0;
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = Properties.Resources.boxcom_100;
            this.logoPictureBox.Location = new System.Drawing.Point( 5, 3 );
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding( 5, 3, 3, 3 );
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size( 105, 101 );
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            // 
            // advancedSettingsLinkLabel
            // 
            this.advancedSettingsLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.advancedSettingsLinkLabel.AutoSize = true;
            this.advancedSettingsLinkLabel.Location = new System.Drawing.Point( 7, 152 );
            this.advancedSettingsLinkLabel.Margin = new System.Windows.Forms.Padding( 7, 6, 3, 3 );
            this.advancedSettingsLinkLabel.Name = "advancedSettingsLinkLabel";
            this.advancedSettingsLinkLabel.Size = new System.Drawing.Size( 116, 13 );
            this.advancedSettingsLinkLabel.TabIndex = 2;
            this.advancedSettingsLinkLabel.TabStop = true;
            this.advancedSettingsLinkLabel.Text = "Advanced Box settings";
            this.advancedSettingsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.AdvancedSettingsLinkLabelLinkClicked );
            // 
            // advancedSettingsGroupBox
            // 
            this.advancedSettingsGroupBox.AutoSize = true;
            this.advancedSettingsGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.advancedSettingsGroupBox.Controls.Add( this.flowLayoutPanel1 );
            this.advancedSettingsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advancedSettingsGroupBox.Location = new System.Drawing.Point( 3, 171 );
            this.advancedSettingsGroupBox.Name = "advancedSettingsGroupBox";
            this.advancedSettingsGroupBox.Padding = new System.Windows.Forms.Padding( 3, 3, 3, 9 );
            this.advancedSettingsGroupBox.Size = new System.Drawing.Size( 290, 51 );
            this.advancedSettingsGroupBox.TabIndex = 3;
            this.advancedSettingsGroupBox.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add( this.label1 );
            this.flowLayoutPanel1.Controls.Add( this.maxFileSizeNumericUpDown );
            this.flowLayoutPanel1.Controls.Add( this.label2 );
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point( 3, 16 );
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size( 284, 26 );
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 3, 6 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 90, 13 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Split archives into";
            // 
            // maxFileSizeNumericUpDown
            // 
            this.maxFileSizeNumericUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.maxFileSizeNumericUpDown.Location = new System.Drawing.Point( 99, 3 );
            this.maxFileSizeNumericUpDown.Maximum = new decimal( new int[] { 1048576, 0, 0, 0 } );
            this.maxFileSizeNumericUpDown.Name = "maxFileSizeNumericUpDown";
            this.maxFileSizeNumericUpDown.Size = new System.Drawing.Size( 66, 20 );
            this.maxFileSizeNumericUpDown.TabIndex = 1;
            this.maxFileSizeNumericUpDown.ValueChanged += new System.EventHandler( this.MaxFileSizeNumericUpDownValueChanged );
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point( 171, 6 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 23, 13 );
            this.label2.TabIndex = 2;
            this.label2.Text = "MB";
            // 
            // BoxcomConfigurationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add( this.tableLayoutPanel1 );
            this.Name = "BoxcomConfigurationControl";
            this.Size = new System.Drawing.Size( 296, 225 );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.configurationTablePanel.ResumeLayout( false );
            ( ( System.ComponentModel.ISupportInitialize )( this.logoPictureBox ) ).EndInit();
            this.advancedSettingsGroupBox.ResumeLayout( false );
            this.advancedSettingsGroupBox.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout( false );
            this.flowLayoutPanel1.PerformLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.maxFileSizeNumericUpDown ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
