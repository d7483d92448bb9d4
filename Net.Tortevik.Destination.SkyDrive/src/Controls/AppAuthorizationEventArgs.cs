/*
 * Carries the outcome of an app authorization: either the access token as JSON or the error that
 * stopped it, each constructor setting one and leaving the other null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    public class AppAuthorizationEventArgs : EventArgs
    {
        public AppAuthorizationEventArgs(JObject accessToken)
        {
            AccessToken = accessToken;
        }

        public AppAuthorizationEventArgs(Exception error)
        {
            Error = error;
        }

        public JObject AccessToken { get; private set; }

        public Exception Error { get; private set; }
    }
}
