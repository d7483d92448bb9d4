using System;

namespace Net.Tortevik.Destination.Boxcom {
    /// <summary>
    /// The application's registration with the service, sent when signing in.
    /// </summary>
    internal static class BoxcomAppConstants {
        internal const String ClientId = "YOUR_CLIENT_ID";
        internal const String ClientSecret = "YOUR_CLIENT_SECRET";
    }
}
