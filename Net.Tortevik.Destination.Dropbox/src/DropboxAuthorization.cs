/*
 * Exchanges an API client's OAuth1 credentials for an OAuth2 token by posting to a fixed path on
 * the API base address, which the DROPBOX_API_URI environment variable can replace. Once the API-1
 * cutoff time has passed, any failure is rethrown as a DestinationException with code 512 and a
 * localized message. Before the cutoff, the original exception propagates unchanged.
 */
using System;
using Spring.Http;
using Spring.Rest.Client;
using Spring.Social.Dropbox.Api;
using Spring.Social.OAuth1;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Business.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
    public static class DropboxAuthorization
    {
        private const string TokenFromOAuth1Location = "/1/oauth2/token_from_oauth1";

        public static OAuth2Token GetTokenFromOAuth1(IDropbox dropbox)
        {
            try
            {
                // No request callback is passed, and the JSON response is read into an
                // OAuth2Token.
                return dropbox.RestOperations.Execute((Environment.GetEnvironmentVariable("DROPBOX_API_URI") ?? ServiceConnection.ApiLocation) + TokenFromOAuth1Location, HttpMethod.POST, null,
                    new JsonDataExtractor<OAuth2Token>());
            }
            catch (Exception ex)
            {
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        LocalStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }
                throw;
            }
        }
    }
}
