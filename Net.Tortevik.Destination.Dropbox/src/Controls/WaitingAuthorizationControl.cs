using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Dropbox.Controls {
  /// <summary>
  /// Shown while the user approves the request token in the browser: Done exchanges it for the
  /// access token, Cancel is handled by the owner through cancelLinkLabel.
  /// </summary>
  public partial class WaitingAuthorizationControl : UserControl {
    public WaitingAuthorizationControl() {
      InitializeComponent();

      // The designer text is the template; UpdateData fills the product name into it.
      _messageFormat = messageLabel.Text;
    }

    private readonly string _messageFormat;

    /// <summary>Gets the request token being approved.</summary>
    public Func<Spring.Social.OAuth1.OAuthToken> OnGetAuthToken;

    /// <summary>Gets the current job description, for the product name in the text.</summary>
    public Func<JobDescription> OnGetJobDescription;

    /// <summary>Raised with the access token once the approved request token is exchanged.</summary>
    public event EventHandler<AuthorizationCompletedEventArgs> AuthorizationCompleted;

    public void UpdateData() {
      messageLabel.Text = AuthorizeControl.FormatMessage(_messageFormat, OnGetJobDescription);
    }

    private void OnLoad(object sender, EventArgs e) {
      // The job description callback is set after the constructor ran.
      UpdateData();
    }

    private void OnDoneButtonClick(object sender, EventArgs e) {
      try {
        // OAuth 1.0 sign-in gives no verifier back.
        var accessToken = DropboxDestinationConnection.GetAccessToken(OnGetAuthToken(), null);
        AuthorizationCompleted?.Invoke(this, new AuthorizationCompletedEventArgs { AccessToken = accessToken });
      } catch (Exception ex) {
        MessageBox.Show(this, ExceptionTool.GetFullMessage(ex), "Dropbox", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
