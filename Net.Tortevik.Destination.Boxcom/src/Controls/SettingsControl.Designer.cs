namespace Net.Tortevik.Destination.Boxcom.Controls {
    partial class SettingsControl {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.Label pathLabel;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Button changeAccountButton;

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.userLabel = new System.Windows.Forms.Label();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.pathLabel = new System.Windows.Forms.Label();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.changeAccountButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            this.tableLayoutPanel1.Controls.Add( this.userLabel, 0, 0 );
            this.tableLayoutPanel1.Controls.Add( this.userNameLabel, 1, 0 );
            this.tableLayoutPanel1.Controls.Add( this.pathLabel, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.pathTextBox, 1, 1 );
            this.tableLayoutPanel1.Controls.Add( this.changeAccountButton, 1, 2 );
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.tableLayoutPanel1.Size = new System.Drawing.Size( 176, 93 );
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // userLabel
            // 
            this.userLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point( 3, 6 );
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size( 32, 13 );
            this.userLabel.TabIndex = 0;
            this.userLabel.Text = "User:";
            // 
            // userNameLabel
            // 
            this.userNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new System.Drawing.Point( 47, 6 );
            this.userNameLabel.MaximumSize = new System.Drawing.Size( 120, 0 );
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size( 0, 13 );
            this.userNameLabel.TabIndex = 1;
            // 
            // pathLabel
            // 
            this.pathLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pathLabel.AutoSize = true;
            this.pathLabel.Location = new System.Drawing.Point( 3, 32 );
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Size = new System.Drawing.Size( 39, 13 );
            this.pathLabel.TabIndex = 2;
            this.pathLabel.Text = "Folder:";
            // 
            // pathTextBox
            // 
            this.pathTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pathTextBox.Location = new System.Drawing.Point( 47, 29 );
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.Size = new System.Drawing.Size( 120, 20 );
            this.pathTextBox.TabIndex = 3;
            this.pathTextBox.TextChanged += new System.EventHandler( this.PathTextBoxTextChanged );
            // 
            // changeAccountButton
            // 
            this.changeAccountButton.Location = new System.Drawing.Point( 47, 55 );
            this.changeAccountButton.Name = "changeAccountButton";
            this.changeAccountButton.Size = new System.Drawing.Size( 120, 25 );
            this.changeAccountButton.TabIndex = 4;
            this.changeAccountButton.Text = "Change account...";
            this.changeAccountButton.UseVisualStyleBackColor = true;
            this.changeAccountButton.Click += new System.EventHandler( this.ChangeAccountButtonClick );
            // 
            // SettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add( this.tableLayoutPanel1 );
            this.Name = "SettingsControl";
            this.Size = new System.Drawing.Size( 176, 93 );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
