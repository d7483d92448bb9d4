/*
 * A Windows Forms control that shows an instruction text and an Authorize button and passes the
 * user's click to OpenAuthorization.DoAuthorization. That call gets two callbacks:
 * RaiseRequestAuthorization disables the button and raises RequestAuthorization, and
 * RaiseAppAuthorization re-enables it and raises AppAuthorization. On load, the instruction text
 * is filled in with the product name that the OnGetJobDescription callback supplies.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom.Controls
{
    /// <summary>
    /// The Authorize Control displays an Authorize button which, when clicked, starts the
    /// authorization in the browser and reports when it is requested and when it is done.
    /// </summary>
    public class AuthorizeControl : UserControl
    {
        private IContainer components;
        private FlowLayoutPanel notAuthPanel;

        /// <summary>
        /// Event raised when authorization is requested.
        /// </summary>
        public event EventHandler<EventArgs> RequestAuthorization;

        ///<summary>
        /// Event raised when authorization in app is done
        /// </summary>
        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        public AuthorizeControl()
        {
            InitializeComponent();

            // Keeps the designer text, including its {0} placeholder, as a format template before
            // the Load handler overwrites textBox1.Text.
            MessageLabel = textBox1.Text;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthorizeControl));
            this.notAuthPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.authorizeButton = new System.Windows.Forms.Button();
            this.notAuthPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // notAuthPanel
            // 
            this.notAuthPanel.AutoSize = true;
            this.notAuthPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.notAuthPanel.Controls.Add(this.textBox1);
            this.notAuthPanel.Controls.Add(this.authorizeButton);
            this.notAuthPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.notAuthPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.notAuthPanel.Location = new System.Drawing.Point(0, 0);
            this.notAuthPanel.Name = "notAuthPanel";
            this.notAuthPanel.Size = new System.Drawing.Size(194, 93);
            this.notAuthPanel.TabIndex = 3;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.textBox1.Location = new System.Drawing.Point(3, 6);
            this.textBox1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(188, 53);
            this.textBox1.TabIndex = 2;
            this.textBox1.TabStop = false;
            this.textBox1.Text = "Click \"Authorize\" to open the browser and allow {0} to access Box. Click Finish when done.";
            // 
            // authorizeButton
            // 
            this.authorizeButton.AccessibleName = "AuthorizeButton";
            this.authorizeButton.Image = ((System.Drawing.Image)(resources.GetObject("authorizeButton.Image")));
            this.authorizeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.authorizeButton.Location = new System.Drawing.Point(3, 65);
            this.authorizeButton.Name = "authorizeButton";
            this.authorizeButton.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.authorizeButton.Size = new System.Drawing.Size(119, 25);
            this.authorizeButton.TabIndex = 1;
            this.authorizeButton.Text = "Authorize...";
            this.authorizeButton.UseVisualStyleBackColor = true;
            this.authorizeButton.Click += new System.EventHandler(this.AuthorizeButtonClick);
            //
            // AuthorizeControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.notAuthPanel);
            this.Name = "AuthorizeControl";
            this.Size = new System.Drawing.Size(194, 93);
            this.Load += new EventHandler(AuthorizeControlLoad);
            this.notAuthPanel.ResumeLayout(false);
            this.notAuthPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Get the MessageLabel from the text box.
        /// </summary>
        protected string MessageLabel { get; private set; }

        private void AuthorizeControlLoad(object sender, EventArgs e)
        {
            var jd = GetJobDescription();
            // With ProductName "Acme", the text reads "...allow Acme to access Box..."; with no
            // job description, the template with "{0}" stays shown.
            textBox1.Text = jd != null ? String.Format(MessageLabel, jd.ProductName) : textBox1.Text;
        }

        /// <summary>
        /// Raise the Request Authorization event.
        /// </summary>
        protected void RaiseRequestAuthorization()
        {
            // Disables the button through Invoke on the control's thread, so a second
            // authorization can't be started while one is pending.
            this.Invoke(new Action(() => authorizeButton.Enabled = false));
            authorizeButton.Enabled = false;
            EventHandler<EventArgs> handler = RequestAuthorization;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise the App Authorisation event.
        /// </summary>
        protected void RaiseAppAuthorization(AppAuthorizationEventArgs e)
        {
            // Re-enables the button once the app authorization result arrives, so the user can
            // authorize again.
            this.Invoke(new Action(() => authorizeButton.Enabled = true));
            authorizeButton.Enabled = true;
            EventHandler<AppAuthorizationEventArgs> handler = AppAuthorization;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void AuthorizeButtonClick(object sender, EventArgs e)
        {
            // Passes this control and both raise methods as callbacks, leaving the authorization
            // flow to DoAuthorization.
            OpenAuthorization.DoAuthorization(this, RaiseRequestAuthorization, RaiseAppAuthorization);
        }

        private IJobDescription GetJobDescription()
        {
            // Copies the delegate to a local so the null check and the call use the same value;
            // returns null when no callback is set.
            var onGetJobDescription = OnGetJobDescription;
            return onGetJobDescription != null ? onGetJobDescription() : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> Get/set the callback that gets the current JobDescription.</summary>
        public Func<IJobDescription> OnGetJobDescription;

        private TextBox textBox1;
        public Button authorizeButton;
    }
}
