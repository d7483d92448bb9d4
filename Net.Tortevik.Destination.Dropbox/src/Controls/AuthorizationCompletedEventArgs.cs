using System;
using Spring.Social.OAuth1;

namespace Net.Tortevik.Destination.Dropbox.Controls {
  /// <summary>
  /// Carries the access token and secret a completed sign-in was given.
  /// </summary>
  public class AuthorizationCompletedEventArgs : EventArgs {
    public OAuthToken AccessToken { get; set; }
  }
}
