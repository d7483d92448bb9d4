namespace Net.Tortevik.Destination.Dropbox.Controls {
  partial class AuthorizeControl {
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
      this.messageLabel = new System.Windows.Forms.Label();
      this.authorizeButton = new System.Windows.Forms.Button();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.Controls.Add(this.messageLabel);
      this.flowLayoutPanel1.Controls.Add(this.authorizeButton);
      this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(190, 104);
      this.flowLayoutPanel1.TabIndex = 0;
      // 
      // messageLabel
      // 
      this.messageLabel.Location = new System.Drawing.Point(3, 6);
      this.messageLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
      this.messageLabel.Name = "messageLabel";
      this.messageLabel.Size = new System.Drawing.Size(184, 56);
      this.messageLabel.TabIndex = 0;
      this.messageLabel.Text = "Click \"Authorize\" to open the Dropbox sign-in page in the browser and allow {0} to access your Dropbox.";
      // 
      // authorizeButton
      // 
      this.authorizeButton.Location = new System.Drawing.Point(3, 68);
      this.authorizeButton.Name = "authorizeButton";
      this.authorizeButton.Size = new System.Drawing.Size(100, 25);
      this.authorizeButton.TabIndex = 1;
      this.authorizeButton.Text = "Authorize...";
      this.authorizeButton.UseVisualStyleBackColor = true;
      this.authorizeButton.Click += new System.EventHandler(this.OnAuthorizeButtonClick);
      // 
      // AuthorizeControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.flowLayoutPanel1);
      this.Name = "AuthorizeControl";
      this.Size = new System.Drawing.Size(190, 104);
      this.Load += new System.EventHandler(this.OnLoad);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label messageLabel;
    private System.Windows.Forms.Button authorizeButton;
  }
}
