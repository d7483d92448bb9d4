/*
 * Carries out backup file operations against a SkyDrive explorer: existence checks, folder
 * creation, upload with size verification, delete and search. Every path is resolved relative to
 * BackupFolder. That folder is set when the connection reports connected, as the root or the
 * configured Path created under it, and is cleared on disconnect. The constructor also runs the
 * connected handler itself when the connection is already active. Paths are split on either slash
 * into name segments. Remote failures are wrapped in DestinationException with an
 * operation-specific error, and upload and verify poll the remote side for up to three minutes
 * before treating the file as missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.SkyDrive {
  public class SkyDriveDestinationFiles : DestinationFilesBase {

    public SkyDriveDestinationFiles(IBackupDestination destination) : base(destination) {
      // This must be assigned before the connected handler runs below, because that handler reads
      // Explorer, which locks on it.
      _syncRoot = new object();

      destination.Connection.OnConnected += OnConnectionConnected;
      destination.Connection.OnDisconnected += OnConnectionDisconnected;

      // Connected has already fired for an active connection, so the handler is invoked directly
      // to set BackupFolder.
      if (destination.Connection.IsActive) {
        OnConnectionConnected(destination.Connection, EventArgs.Empty);
      }
    }

    protected override char[] DoGetPathSeparator() {
      return PathSeparators;
    }

    protected override bool DoIsFolderExists(string path) {

      // An empty path denotes BackupFolder itself, which counts as existing without a remote
      // request.
      if (string.IsNullOrEmpty(path)) {
        return true;
      }

      SkyDriveFolderInfo folderInfo;

      try {
        // Both separators split, so "a/b\c" becomes the segments "a", "b", "c" below BackupFolder.
        var folderNames = path.Split(PathSeparators);
        folderInfo = Explorer.RequestFolder(BackupFolder, folderNames);
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFolderExistsError, LocalStrings.SkyDriveDestinationError, error, true);
      }

      // RequestFolder returning null means the folder was not found.
      return folderInfo != null;
    }

    protected override bool DoIsFileExists(string path) {

      SkyDriveFileSystemItem fileSystemItem;

      try {
        var folderNames = path.Split(PathSeparators);
        // Only items of type "file" count, so a folder at this path reports false.
        fileSystemItem = Explorer.RequestFileSystemItem(BackupFolder, folderNames, "file");
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFileExistsError, LocalStrings.SkyDriveDestinationError, error);
      }

      return fileSystemItem != null;
    }

    protected override void DoCreateFolder(string path) {
      try {

        // An empty path would mean BackupFolder itself, so nothing is created.
        if (!string.IsNullOrEmpty(path)) {
          var folderNames = path.Split(PathSeparators);
          Explorer.CreateFolder(BackupFolder, folderNames);
        }
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFolderCreateError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override void DoUploadFile(FileInfo localFile, string remotePath) {
      var logger = Logger;
      logger.Debug("{0}. LocalFile: \"{1}\"; RemotePath: \"{2}\"", nameof(DoUploadFile), localFile.FullName, remotePath);

      var explorer = Explorer;
      try {

        var remoteFolderPath = ExtractFilePath(remotePath);
        // With no folder part the file goes straight into BackupFolder. Otherwise CreateFolder
        // supplies the target folder for the segment chain under it.
        var remoteFolder = string.IsNullOrEmpty(remoteFolderPath) ? BackupFolder : explorer.CreateFolder(BackupFolder, remoteFolderPath.Split(PathSeparators));

        logger.Trace("{0}. Uploading the file... FolderId: \"{1}\"; FolderName: \"{2}\"; LocalFileName: \"{3}\"; LocalFileLength: \"{4}\"", nameof(DoUploadFile), remoteFolder.Id, remoteFolder.Name, localFile.FullName, localFile.Length);
        var uploadedFile = explorer.UploadFile(remoteFolder, localFile, 3600000);
        logger.Trace("{0}. The file has uploaded. File: \"{1}\"", nameof(DoUploadFile), uploadedFile);

        SkyDriveFileInfo remoteFile = null;
        var watch = Stopwatch.StartNew();
        try {
          // Requests repeat with 2.5 s pauses until information arrives or 3 minutes pass. That
          // allows at most about 72 requests, and fewer if each request is slow.
          while (remoteFile == null && watch.Elapsed.TotalMinutes < 3) {
            logger.Trace("{0}. Requesting the remote file information... FileId: \"{1}\"", nameof(DoUploadFile), uploadedFile.Id);
            remoteFile = explorer.RequestFileInfo(uploadedFile.Id);
            logger.Trace("{0}. File info has requested. File: \"{1}\"; Elapsed: \"{2}\"", nameof(DoUploadFile), remoteFile, watch.Elapsed);
            if (remoteFile == null) {
              logger.Trace("{0}. File information is null. Pause: \"{1}\"", nameof(DoUploadFile), 2500);
              Thread.Sleep(2500);
            }
          }
        } finally {
          watch.Stop();
        }

        if (remoteFile == null) {
          logger.Warn("{0}. File information is null. Throwing an exception...", nameof(DoUploadFile));
          // Both this exception and the one below are caught by the outer catch and rewrapped as
          // DestinationFileUploadError.
          throw new DestinationException(DestinationError.ErrorVerifyingRemoteFileSize, string.Concat(LocalStrings.ErrorGettingFileSize, " ", string.Format(LocalStrings.ErrorFile0NotFound, remotePath)), true);
        }

        if (!IsNeedToVerifyFile) {
          if (!DoVerifyFile(localFile, remoteFile, out var message)) {
            throw new DestinationException(DestinationError.ErrorVerifyingRemoteFileSize, message, true);
          }

          // The static check returns a null message on success, so the generic "size verified"
          // text is logged.
          Destination.Logger.LogInfo(string.IsNullOrEmpty(message) ? Net.Tortevik.Destination.Resources.Strings.RemoteFileSizeVerified : message);
        }
      } catch (Exception error) {
        logger.ErrorException(nameof(DoUploadFile) + ". Exception", error);
        throw new DestinationException(DestinationError.DestinationFileUploadError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override void DoDeleteFile(string remotePath) {
      try {
        // A file that is already missing is ignored, so deleting twice does not fail.
        var remoteFile = Explorer.RequestFileSystemItem(BackupFolder, remotePath.Split(PathSeparators), "file");
        if (remoteFile != null) {
          Explorer.DeleteFile(remoteFile.Id);
        }
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFileDeleteError, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern) {

      IRemoteFileInfo[] result;

      try {
        SkyDriveFolderInfo folder;
        if (string.IsNullOrEmpty(path)) {
          folder = BackupFolder;
        } else {
          folder = Explorer.RequestFolder(BackupFolder, path.Split(PathSeparators));
          // A missing folder gives an empty result rather than an error.
          if (folder == null) {
            return new IRemoteFileInfo[0];
          }
        }

        // An empty pattern matches every item, and any other pattern is applied to each item name
        // through IsFitMask.
        result = Explorer.SearchItems(folder, name => string.IsNullOrEmpty(searchPattern) || IsFitMask(name, searchPattern)).Select(ToRemoteFileInfo).ToArray();
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationFilesSearchError, LocalStrings.SkyDriveDestinationError, error);
      }
      return result;
    }

    protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message) {

      var logger = Logger;
      logger.Debug("{0}. LocalFile: \"{1}\"", nameof(DoVerifyFile), localFile.FullName);

      try {
        SkyDriveFileSystemItem remoteFile = null;
        // BackupFolder is read once, so every polling attempt searches the same folder even if a
        // disconnect clears the property meanwhile.
        var backupFolder = BackupFolder;
        var watch = Stopwatch.StartNew();
        try {
          // Requests repeat at 1 s intervals for up to 3 minutes.
          while (remoteFile == null && watch.Elapsed.TotalMinutes < 3) {
            logger.Debug("{0}. Requesting remote file information... BackupFolder: \"{1}\"; RemotePath: \"{2}\"; FileType: \"{3}\"", nameof(DoVerifyFile), backupFolder, remotePath, "file");
            remoteFile = Explorer.RequestFileSystemItem(backupFolder, remotePath.Split(PathSeparators), "file");
            if (remoteFile == null) {
              logger.Trace("{0}. Null value has returned. Pause: \"{1}\"", nameof(DoVerifyFile), 1000);
              Thread.Sleep(1000);
            }
          }
        } finally {
          watch.Stop();
        }

        if (remoteFile == null) {
          message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
          logger.Warn("{0}. Returning file not found error... Message: \"{1}\"", nameof(DoVerifyFile), message);
          return false;
        }
        logger.Trace("{0}. RemoteFileName: \"{1}\"; RemoteFileSize: \"{2}\"; LocalFileName: \"{3}\"; LocalFileSize: \"{4}\"", nameof(DoVerifyFile), remoteFile.Name, remoteFile.Size, localFile.Name, localFile.Length);
        return DoVerifyFile(localFile, remoteFile, out message);
      } catch (Exception error) {
        logger.ErrorException(nameof(DoVerifyFile) + ". Exception", error);
        throw new DestinationException(DestinationError.ErrorVerifyingRemoteFileSize, LocalStrings.SkyDriveDestinationError, error);
      }
    }

    /// <summary>
    /// Shared by upload and verify. It succeeds only when the remote size is known and equals the
    /// local length. For example, a remote size of 1024 against a local 1000 fails with the
    /// size-mismatch message, and an unknown remote size fails with ErrorGettingFileSize.
    /// </summary>
    internal static bool DoVerifyFile(FileInfo localFile, SkyDriveFileSystemItem remoteFile, out string message) {

      bool result;
      var logger = Logger;
      logger.Debug("{0}. LocalFile: \"{1}\"; RemoteFile: \"{2}\"", nameof(DoVerifyFile), localFile.FullName, remoteFile);

      if (remoteFile.Size.HasValue) {

        if (remoteFile.Size != localFile.Length) {

          message = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, remoteFile.Size, localFile.Name);
          logger.Warn("{0}. The remote file size is not equals the the local one. Returning an error... Message: \"{1}\"", nameof(DoVerifyFile), message);
          result = false;

        } else {

          message = null;
          result = true;

        }

      } else {

        message = LocalStrings.ErrorGettingFileSize;
        logger.Warn("{0}. Remote file size is null. Returning an error... Message: \"{1}\"", nameof(DoVerifyFile), message);
        result = false;

      }

      return result;
    }

    protected SkyDriveFolderInfo BackupFolder { get; private set; }

    private void OnConnectionConnected(object sender, EventArgs e) {
      // An empty Path uses the root itself. Otherwise the Path segments are passed to CreateFolder
      // under the root, whose result becomes the backup folder.
      var folder = (Destination.Configuration as SkyDriveDestinationConfiguration).Path;
      var root = Explorer.RequestRootFolder();
      BackupFolder = string.IsNullOrEmpty(folder) ? root : Explorer.CreateFolder(root, folder.Split(PathSeparators));
    }

    private void OnConnectionDisconnected(object sender, EventArgs e) {
      BackupFolder = null;
    }

    public override string GetDestinationTextToLog(string destinationText) {
      return string.Format("{0}:{1}", Destination.Name, destinationText);
    }

    protected SkyDriveExplorer Explorer {

      get {
        // The explorer is built once under the lock. If the connection has no provider yet it
        // stays null, and the next read tries again.
        if (_explorer == null) {
          lock (_syncRoot) {
            if (_explorer == null) {
              var provider = (Destination.Connection as SkyDriveDestinationConnection).Provider;
              _explorer = provider != null ? new SkyDriveExplorer(provider) : null;
            }
          }
        }
        return _explorer;
      }

      set {
        // Assigning null forces the getter to rebuild the explorer from the connection's current
        // provider.
        if (!ReferenceEquals(_explorer, value)) {
          lock (_syncRoot) {
            _explorer = value;
          }
        }
      }
    }

    /// <summary>
    /// Path receives the item Id, not a slash path. Types other than "file" and "folder" map to
    /// Unknown.
    /// </summary>
    internal static IRemoteFileInfo ToRemoteFileInfo(SkyDriveFileSystemItem item) {
      return new DefaultRemoteFileInfo {
        Name = item.Name,
        Path = item.Id,
        Type = item.Type == "file" ? FileType.File : item.Type == "folder" ? FileType.Directory : FileType.Unknown,
        Attributes = new DefaultRemoteFileAttributes {
          CreatedDateTime = item.CreatedAt,
          UpdatedDateTime = item.UpdatedAt
        }
      };
    }

    private static readonly char[] PathSeparators = { '/', '\\' };

    /// <summary>
    /// Volatile so that the unlocked null check in Explorer sees a value published under the lock
    /// by another thread.
    /// </summary>
    private volatile SkyDriveExplorer _explorer;
    private readonly object _syncRoot;

    /// <summary>
    /// The logger is looked up from NLog on every access instead of being cached.
    /// </summary>
    private static NLog.Logger Logger { get { return NLog.LogManager.GetCurrentClassLogger(); } }

  }

}
