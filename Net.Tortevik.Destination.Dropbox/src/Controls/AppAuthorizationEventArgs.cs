using System;
using Spring.Social.OAuth1;

namespace Net.Tortevik.Destination.Dropbox.Controls {
  /// <summary>
  /// Carries the request token of a sign-in that has been opened in the browser.
  /// </summary>
  public class AppAuthorizationEventArgs : EventArgs {
    public OAuthToken AuthToken { get; set; }
  }
}
