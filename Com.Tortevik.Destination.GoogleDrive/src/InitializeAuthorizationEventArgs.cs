/*
 * Carries the authorization URI, the OAuth client and the pending authorization state to whoever
 * handles an authorization request, and gives that handler a place to return the outcome.
 */
using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Authentication.OAuth2;
using IAuthorizationState = DotNetOpenAuth.OAuth2.IAuthorizationState;

namespace Com.Tortevik.Destination.GoogleDrive
{
    internal class InitializeAuthorizationEventArgs : EventArgs
    {
        internal InitializeAuthorizationEventArgs(Uri authUri, NativeApplicationClient client, IAuthorizationState state)
        {
			AuthUri = authUri;
			Client = client;
			State = state;
        }

        internal Uri AuthUri { get; private set; }
        internal NativeApplicationClient Client { get; private set; }
        internal IAuthorizationState State { get; private set; }
        /// <summary>
        /// Starts as null and is the only writable property, so a handler stores the obtained
        /// authorization state here.
        /// </summary>
        internal IAuthorizationState Result { get; set; }
    }
}
