/*
 * Supplies the app key, app secret and OAuth redirect URI that DropboxAuthorization sends to the
 * authorize and token endpoints.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
    internal static class AppData
    {
        internal static string GetAppKey() => "YOUR_APP_KEY";

        internal static string GetAppSecret() => "YOUR_APP_SECRET";

        internal static string GetRedirectUri() => "https://backup-service.example/oauth/dropbox";
    }
}
