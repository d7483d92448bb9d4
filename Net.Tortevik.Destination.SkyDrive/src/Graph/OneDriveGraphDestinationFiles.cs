using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Graph {

  /// <summary>
  /// The file operations of the Live files through Graph REST calls; items are addressed by their
  /// path under the configured folder of the drive's root.
  /// </summary>
  public class OneDriveGraphDestinationFiles : DestinationFilesBase {

    public OneDriveGraphDestinationFiles(IBackupDestination destination) : base(destination) {}

    protected override char[] DoGetPathSeparator() {
      return PathSeparators;
    }

    protected override bool DoIsFolderExists(string path) {
      // An empty path means the backup folder itself, which is taken to exist.
      if (string.IsNullOrEmpty(path)) {
        return true;
      }

      try {
        var item = RequestItem(BackupPath(path));
        return item != null && item.Type == "folder";
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFolderExistsError, LocalStrings.SkyDriveDestinationError, error, true);
      }
    }

    protected override bool DoIsFileExists(string path) {
      try {
        var item = RequestItem(BackupPath(path));
        return item != null && item.Type == "file";
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFileExistsError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override void DoCreateFolder(string path) {
      try {
        CreateFolder(BackupPath(path));
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFolderCreateError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    /// <summary>
    /// Creates the file's folders, puts its content and compares the size of the item the service
    /// returns with the local file, as the Live files do.
    /// </summary>
    protected override void DoUploadFile(FileInfo localFile, string remotePath) {
      try {
        var path = BackupPath(remotePath);
        CreateFolder(ExtractFilePath(path));
        var uploadedFile = ToItem(Send(HttpMethod.Put, ItemUrl(path) + "/content", new ByteArrayContent(File.ReadAllBytes(localFile.FullName))));

        if (!IsNeedToVerifyFile) {
          if (!SkyDriveDestinationFiles.DoVerifyFile(localFile, uploadedFile, out var message)) {
            throw new DestinationException(DestinationError.ErrorVerifyingRemoteFileSize, message, true);
          }

          Destination.Logger.LogInfo(string.IsNullOrEmpty(message) ? Net.Tortevik.Destination.Resources.Strings.RemoteFileSizeVerified : message);
        }
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFileUploadError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override void DoDeleteFile(string remotePath) {
      try {
        var item = RequestItem(BackupPath(remotePath));
        // A file that is not found is skipped without error, so repeated deletes succeed.
        if (item != null && item.Type == "file") {
          Send(HttpMethod.Delete, "/me/drive/items/" + Uri.EscapeDataString(item.Id));
        }
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFileDeleteError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern) {
      try {
        var children = Send(HttpMethod.Get, ItemUrl(BackupPath(path)) + "/children");
        // A missing search folder gives an empty result instead of an error.
        if (children == null) {
          return new IRemoteFileInfo[0];
        }

        return children["value"].Select(x => ToItem((JObject)x))
          .Where(x => string.IsNullOrEmpty(searchPattern) || IsFitMask(x.Name, searchPattern))
          .Select(SkyDriveDestinationFiles.ToRemoteFileInfo).ToArray();
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFilesSearchError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message) {
      try {
        var item = RequestItem(BackupPath(remotePath));
        if (item == null) {
          message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
          return false;
        }

        return SkyDriveDestinationFiles.DoVerifyFile(localFile, item, out message);
      } catch (Exception error) {
        throw new DestinationException(DestinationError.ErrorVerifyingRemoteFileSize, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    public override string GetDestinationTextToLog(string destinationText) {
      return string.Format("{0}:{1}", Destination.Name, destinationText);
    }

    /// <summary>
    /// The path under the drive's root: the configured folder joined with the given path.
    /// </summary>
    private string BackupPath(string path) {
      return CombinePaths((Destination.Configuration as SkyDriveDestinationConfiguration).Path, path);
    }

    /// <summary>
    /// Each level is looked up first and created only when absent.
    /// </summary>
    private void CreateFolder(string path) {
      var parent = string.Empty;
      foreach (var name in path.Split(PathSeparators).Where(x => x.Length > 0)) {
        var folder = CombinePaths(parent, name);
        if (RequestItem(folder) == null) {
          var body = new JObject { ["name"] = name, ["folder"] = new JObject(), ["@microsoft.graph.conflictBehavior"] = "fail" };
          Send(HttpMethod.Post, ItemUrl(parent) + "/children", new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
        }
        parent = folder;
      }
    }

    /// <summary>
    /// Null when no item has the path.
    /// </summary>
    private SkyDriveFileSystemItem RequestItem(string path) {
      var item = Send(HttpMethod.Get, ItemUrl(path));
      return item == null ? null : ToItem(item);
    }

    private static string ItemUrl(string path) {
      return string.IsNullOrEmpty(path)
        ? "/me/drive/root"
        : "/me/drive/root:/" + string.Join("/", path.Split(PathSeparators).Select(Uri.EscapeDataString)) + ":";
    }

    /// <summary>
    /// A drive item in the shape of a Live item, so the Live files' checks apply to it.
    /// </summary>
    private static SkyDriveFileSystemItem ToItem(JObject driveItem) {
      return SkyDriveFileSystemItem.Create(new JObject {
        ["id"] = driveItem["id"],
        ["name"] = driveItem["name"],
        ["type"] = driveItem["folder"] != null ? "folder" : "file",
        ["size"] = driveItem["size"],
        ["created_time"] = driveItem["createdDateTime"],
        ["updated_time"] = driveItem["lastModifiedDateTime"]
      });
    }

    /// <summary>
    /// Sends a request through the connection's Graph client, signed by its authentication
    /// provider. A GET of a missing item gives null; any other failure is thrown.
    /// </summary>
    private JObject Send(HttpMethod method, string url, HttpContent content = null) {
      var client = (Destination.Connection as OneDriveGraphConnection).GraphServiceClient;
      using (var request = new HttpRequestMessage(method, client.BaseUrl + url) { Content = content }) {
        client.AuthenticationProvider.AuthenticateRequestAsync(request).GetAwaiter().GetResult();
        using (var response = client.HttpProvider.SendAsync(request).GetAwaiter().GetResult()) {
          if (response.StatusCode == HttpStatusCode.NotFound && method == HttpMethod.Get) {
            return null;
          }

          var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
          if (!response.IsSuccessStatusCode) {
            throw ResponseChecker.GetError(response.StatusCode, text);
          }

          return string.IsNullOrEmpty(text) ? null : JObject.Parse(text);
        }
      }
    }

    private static readonly char[] PathSeparators = { '/', '\\' };

  }

}
