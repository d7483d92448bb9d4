/*
 * Connects a backup destination to the Microsoft Graph API through one lazily built
 * GraphServiceClient that stamps each request with a bearer token from the destination's SkyDrive
 * configuration. The client is created on the first read of GraphServiceClient under a lock, and
 * CloseConnection discards it so that the next read builds a new one.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Graph;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.SkyDrive.Graph {
  public class OneDriveGraphConnection : DestinationConnectionBase {

    public OneDriveGraphConnection(IBackupDestination destination) : base(destination) {
      _destinationConfiguration = Destination.Configuration as SkyDriveDestinationConfiguration;
    }

    internal GraphServiceClient GraphServiceClient {
      get {
        // Double-checked locking: the unlocked test skips the lock once a client exists, and the
        // second test inside the lock stops two threads that both saw null from each building a
        // client.
        if (ReferenceEquals(_graphServiceClient, null)) {
          lock (_syncRoot) {
            if (ReferenceEquals(_graphServiceClient, null)) {
              OpenConnection();
            }
          }
        }
        return _graphServiceClient;
      }
    }


    protected override void CloseConnection() {
      lock (_syncRoot) {
        _graphServiceClient = null;
      }
    }

    protected override void OpenConnection() {

      // The SKYDRIVE_GRAPH_API_URI environment variable, when set, replaces the default v1.0 Graph
      // endpoint.
      _graphServiceClient = new GraphServiceClient(
        Environment.GetEnvironmentVariable("SKYDRIVE_GRAPH_API_URI") ?? "https://graph.microsoft.com/v1.0",
        new DelegateAuthenticationProvider(
          async requestMessage => {
            // The token is read inside the delegate, so each request carries whatever GetAuthInfo
            // returns at send time rather than a token captured when the client was built.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", _destinationConfiguration.GetAuthInfo().AccessToken);
            return;
          }),
        null);
    }

    private readonly SkyDriveDestinationConfiguration _destinationConfiguration;
    private readonly object _syncRoot = new object();
    private GraphServiceClient _graphServiceClient;

  }

}
