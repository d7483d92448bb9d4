/*
 * Client identifier and secret held as compile-time string constants, visible only inside this
 * assembly.
 */
namespace Com.Tortevik.Destination.GoogleDrive
{
    internal static class ClientCredentials
    {
        internal const string ClientId = @"YOUR_CLIENT_ID.apps.googleusercontent.com";
        internal const string ClientSecret = @"YOUR_CLIENT_SECRET";
    }
}
