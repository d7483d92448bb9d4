namespace Net.Tortevik.Destination.Dropbox.Controls {
  partial class ProfileControl {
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
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.titleLabel = new System.Windows.Forms.Label();
      this.nameLabel = new System.Windows.Forms.Label();
      this.changeButton = new System.Windows.Forms.Button();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.Controls.Add(this.titleLabel);
      this.flowLayoutPanel1.Controls.Add(this.nameLabel);
      this.flowLayoutPanel1.Controls.Add(this.changeButton);
      this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(190, 104);
      this.flowLayoutPanel1.TabIndex = 0;
      // 
      // titleLabel
      // 
      this.titleLabel.Location = new System.Drawing.Point(3, 6);
      this.titleLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
      this.titleLabel.Name = "titleLabel";
      this.titleLabel.Size = new System.Drawing.Size(184, 16);
      this.titleLabel.TabIndex = 0;
      this.titleLabel.Text = "Signed in to Dropbox as:";
      // 
      // nameLabel
      // 
      this.nameLabel.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
      this.nameLabel.Location = new System.Drawing.Point(3, 25);
      this.nameLabel.Name = "nameLabel";
      this.nameLabel.Size = new System.Drawing.Size(184, 32);
      this.nameLabel.TabIndex = 1;
      // 
      // changeButton
      // 
      this.changeButton.Location = new System.Drawing.Point(3, 60);
      this.changeButton.Name = "changeButton";
      this.changeButton.Size = new System.Drawing.Size(160, 25);
      this.changeButton.TabIndex = 2;
      this.changeButton.Text = "Use another account...";
      this.changeButton.UseVisualStyleBackColor = true;
      this.changeButton.Click += new System.EventHandler(this.OnChangeButtonClick);
      // 
      // ProfileControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.flowLayoutPanel1);
      this.Name = "ProfileControl";
      this.Size = new System.Drawing.Size(190, 104);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label titleLabel;
    private System.Windows.Forms.Label nameLabel;
    private System.Windows.Forms.Button changeButton;
  }
}
