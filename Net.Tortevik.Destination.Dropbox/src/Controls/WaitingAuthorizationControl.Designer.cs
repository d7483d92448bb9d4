namespace Net.Tortevik.Destination.Dropbox.Controls {
  partial class WaitingAuthorizationControl {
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
      this.doneButton = new System.Windows.Forms.Button();
      this.cancelLinkLabel = new System.Windows.Forms.LinkLabel();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.Controls.Add(this.messageLabel);
      this.flowLayoutPanel1.Controls.Add(this.doneButton);
      this.flowLayoutPanel1.Controls.Add(this.cancelLinkLabel);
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
      this.messageLabel.Size = new System.Drawing.Size(184, 48);
      this.messageLabel.TabIndex = 0;
      this.messageLabel.Text = "Allow {0} to access your Dropbox in the browser, then click \"Done\".";
      // 
      // doneButton
      // 
      this.doneButton.Location = new System.Drawing.Point(3, 60);
      this.doneButton.Name = "doneButton";
      this.doneButton.Size = new System.Drawing.Size(100, 25);
      this.doneButton.TabIndex = 1;
      this.doneButton.Text = "Done";
      this.doneButton.UseVisualStyleBackColor = true;
      this.doneButton.Click += new System.EventHandler(this.OnDoneButtonClick);
      // 
      // cancelLinkLabel
      // 
      this.cancelLinkLabel.AutoSize = true;
      this.cancelLinkLabel.Location = new System.Drawing.Point(3, 88);
      this.cancelLinkLabel.Name = "cancelLinkLabel";
      this.cancelLinkLabel.Size = new System.Drawing.Size(40, 13);
      this.cancelLinkLabel.TabIndex = 2;
      this.cancelLinkLabel.TabStop = true;
      this.cancelLinkLabel.Text = "Cancel";
      // 
      // WaitingAuthorizationControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.flowLayoutPanel1);
      this.Name = "WaitingAuthorizationControl";
      this.Size = new System.Drawing.Size(190, 104);
      this.Load += new System.EventHandler(this.OnLoad);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label messageLabel;
    private System.Windows.Forms.Button doneButton;
    internal System.Windows.Forms.LinkLabel cancelLinkLabel;
  }
}
