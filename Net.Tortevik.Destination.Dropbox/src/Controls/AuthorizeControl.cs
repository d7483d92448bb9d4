using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;
using Spring.Social.OAuth1;

namespace Net.Tortevik.Destination.Dropbox.Controls {
  /// <summary>
  /// Shows an Authorize button that opens the Dropbox sign-in page in the browser and reports the
  /// request token to approve there.
  /// </summary>
  public partial class AuthorizeControl : UserControl {
    public AuthorizeControl() {
      InitializeComponent();

      // The designer text is the template; UpdateData fills the product name into it.
      _messageFormat = messageLabel.Text;
    }

    private readonly string _messageFormat;

    /// <summary>Gets the current job description, for the product name in the text.</summary>
    public Func<JobDescription> OnGetJobDescription;

    /// <summary>Raised once the sign-in page is open, with the request token it approves.</summary>
    public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

    public void UpdateData() {
      messageLabel.Text = FormatMessage(_messageFormat, OnGetJobDescription);
    }

    /// <summary>
    /// Fills the product name into a sign-in text; without a job description the text stays as it
    /// is, {0} included.
    /// </summary>
    internal static string FormatMessage(string format, Func<JobDescription> onGetJobDescription) {
      var jobDescription = onGetJobDescription?.Invoke();
      return jobDescription != null ? string.Format(format, jobDescription.ProductName) : format;
    }

    private void OnLoad(object sender, EventArgs e) {
      // The job description callback is set after the constructor ran.
      UpdateData();
    }

    private void OnAuthorizeButtonClick(object sender, EventArgs e) {
      RequestAuthorization(this, AppAuthorization);
    }

    /// <summary>
    /// Gets a request token, opens its authorize page in the browser and raises the event with
    /// it; a failure is shown to the user.
    /// </summary>
    internal static void RequestAuthorization(Control sender, EventHandler<AppAuthorizationEventArgs> handler) {
      try {
        string url;
        OAuthToken authToken;
        DropboxDestinationConnection.FetchAuthorizeUrl(out url, out authToken);
        try {
          Process.Start(url);
        } catch (Win32Exception) {
          // Mono cannot open a URL by itself where xdg-open exists: it is asked directly.
          Process.Start("xdg-open", url);
        }
        handler?.Invoke(sender, new AppAuthorizationEventArgs { AuthToken = authToken });
      } catch (Exception ex) {
        MessageBox.Show(sender, ExceptionTool.GetFullMessage(ex), "Dropbox", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
