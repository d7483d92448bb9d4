/*
 * Maps a backup destination's file operations onto a remote folder tree reached through a
 * BoxExplorer. Each relative path is split on '/' or '\' and resolved one folder at a time below a
 * backup root folder, BackupFolderInfo. That root is found or created when the connection reports
 * connected, and cleared on disconnect. The configured root path and the root's id are kept in the
 * configuration's external common data, so a later connection can find the root again by id.
 * Explorer is built lazily from the connection's provider and reset on disconnect, and each
 * operation wraps any failure in a DestinationException with its own code.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Boxcom.Resources;

namespace Net.Tortevik.Destination.Boxcom
{
    public class BoxcomDestinationFiles : DestinationFilesBase
    {
        /// <summary>
        /// Key for the configured path that the stored folder id was resolved for; the connect
        /// handler compares it with config.Path to decide whether the id can be reused.
        /// </summary>
        private const string BackupPathExtData = "Files.BackupPath";
        /// <summary>
        /// Key for the id of the resolved backup root folder.
        /// </summary>
        private const string BackupFolderIdExtData = "Files.RootFolderId";

        public BoxcomDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
            // Created before the event subscriptions because the connect handler can run at once
            // below, and it reaches the Explorer getter, which locks on this object.
            _syncRoot = new object();
            destination.Connection.OnConnected += OnConnectionConnected;
            destination.Connection.OnDisconnected += OnConnectionDisconnected;
            // A connection that is already active will not raise OnConnected again, so the handler
            // is called directly to resolve the backup root now.
            if (destination.Connection.IsActive)
                OnConnectionConnected(destination.Connection, EventArgs.Empty);
        }

        protected override char[] DoGetPathSeparator()
        {
            return PathSeparators;
        }

        protected override bool DoIsFolderExists(string path)
        {
            // An empty path names the backup root itself, which is taken to exist without a remote
            // call.
            if (string.IsNullOrEmpty(path))
                return true;
            BoxFolderMiniInfo remoteFolder;
            try
            {
                // For example "a/b\c" becomes ["a","b","c"], and each part is looked up as a
                // subfolder of the one before; a null result means some part is missing.
                var subPath = path.Split(PathSeparators);
                remoteFolder = Explorer.RequestFolderMini(BackupFolderInfo, subPath);
            }
            catch (Exception ex)
            {
                throw new DestinationException(7003, LocalStrings.BoxDestinationException, ex);
            }
            return remoteFolder != null;
        }

        protected override bool DoIsFileExists(string path)
        {
            BoxItemMiniInfo remoteFile;
            try
            {
                string remotePath = ExtractFilePath(path);
                BoxFolderMiniInfo boxFolder;
                // An empty folder part means the file sits directly in the backup root, so no
                // folder lookup is needed.
                if (string.IsNullOrEmpty(remotePath))
                    boxFolder = BackupFolderInfo;
                else
                {
                    var subPath = remotePath.Split(PathSeparators);
                    boxFolder = Explorer.RequestFolderMini(BackupFolderInfo, subPath);
                }
                // A missing folder cannot hold the file, so false is returned without listing
                // anything.
                if (boxFolder == null)
                    return false;
                string fileName = ExtractFileName(path);
                remoteFile = Explorer.RequestSubItemMini(boxFolder, "file", fileName);
            }
            catch (Exception ex)
            {
                throw new DestinationException(7004, LocalStrings.BoxDestinationException, ex);
            }
            return remoteFile != null;
        }

        protected override void DoCreateFolder(string path)
        {
            try
            {
                // The return happens inside the try block, so an empty path is a silent no-op and
                // the backup root is left as it is.
                if (string.IsNullOrEmpty(path))
                    return;
                var relativePaths = path.Split(PathSeparators);
                // Existing folders along the path are reused and only missing levels are created,
                // so calling this again for the same path adds nothing.
                Explorer.CreateFolder(BackupFolderInfo, relativePaths);
            }
            catch (Exception ex)
            {
                throw new DestinationException(7005, LocalStrings.BoxDestinationException, ex);
            }
        }

        protected override void DoUploadFile(FileInfo localFile, string remotePath)
        {
            Log.Debug("DoUploadFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile == null ? null : localFile.FullName, remotePath);
            try
            {
                string path = ExtractFilePath(remotePath);
                // Unlike delete and verify, upload builds any missing folders on the path before
                // sending the file.
                var boxFolder = string.IsNullOrEmpty(path) ? BackupFolderInfo : Explorer.CreateFolder(BackupFolderInfo, path.Split(PathSeparators));
                Explorer.UploadFile(boxFolder, localFile);
            }
            catch (Exception ex)
            {
                // Logged here as well as wrapped, so the inner error is recorded even if the
                // caller only reports the DestinationException.
                Log.ErrorException("DoUploadFile", ex);
                throw new DestinationException(7006, LocalStrings.BoxDestinationException, ex);
            }
        }

        protected override void DoDeleteFile(string remotePath)
        {
            try
            {
                var path = ExtractFilePath(remotePath);
                // Only looks the folder up, without creating it, so a missing folder or a missing
                // file ends the delete quietly with no error.
                var boxFolder = string.IsNullOrEmpty(path) ? BackupFolderInfo : Explorer.RequestFolderMini(BackupFolderInfo, path.Split(PathSeparators));
                if (boxFolder == null)
                    return;
                var fileName = ExtractFileName(remotePath);
                var boxItem = Explorer.RequestSubItemMini(boxFolder, "file", fileName);
                // The delete is requested with permanently set to true.
                if (boxItem != null)
                    Explorer.DeleteFile(boxItem.Id, true);
            }
            catch (Exception ex)
            {
                throw new DestinationException(7007, LocalStrings.BoxDestinationException, ex);
            }
        }

        protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
        {
            try
            {
                BoxFolderMiniInfo folder;
                if (string.IsNullOrEmpty(path))
                    folder = BackupFolderInfo;
                else
                {
                    folder = Explorer.RequestFolderMini(BackupFolderInfo, path.Split(PathSeparators));
                    if (folder == null)
                        return new IRemoteFileInfo[0];
                }
                // A null or empty pattern accepts every name. SearchItems does not filter by type,
                // so folders matching the pattern are returned along with files.
                var items = Explorer.SearchItems(folder, name => string.IsNullOrEmpty(searchPattern) || IsFitMask(name, searchPattern));
                var remoteItems = items.Select(ToRemoteFileInfo).ToArray();
                return remoteItems;
            }
            catch (Exception ex)
            {
                throw new DestinationException(7008, LocalStrings.BoxDestinationException, ex);
            }
        }

        /// <summary>
        /// Path is filled with the parent folder's id, not a name path, and is empty when the item
        /// has no parent. Type strings other than "file" or "folder" map to FileType.Unknown.
        /// </summary>
        private static IRemoteFileInfo ToRemoteFileInfo(BoxItemMiniInfo boxItemInfo)
        {
            var remoteItemInfo = new DefaultRemoteFileInfo
                                     {
                                         Name = boxItemInfo.Name,
                                         Path = boxItemInfo.Parent == null ? string.Empty : boxItemInfo.Parent.Id,
                                         Type = boxItemInfo.Type == "file" ? FileType.File : boxItemInfo.Type == "folder" ? FileType.Folder : FileType.Unknown,
                                         Attributes =
                                             new DefaultRemoteFileAttributes
                                                 {
                                                     CreatedDateTime = boxItemInfo.CreatedAt,
                                                     UpdatedDateTime = boxItemInfo.ModifiedAt
                                                 }
                                     };
            return remoteItemInfo;
        }

        protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
        {
            try
            {
                var path = ExtractFilePath(remotePath);
                var boxFolder = string.IsNullOrEmpty(path) ? BackupFolderInfo : DoRemoteFunction(() => Explorer.RequestFolderMini(BackupFolderInfo, path.Split(PathSeparators)));
                var fileName = ExtractFileName(remotePath);
                BoxItemMiniInfo boxItem = null;
                // The file may not be listed right after upload, so the lookup is tried up to 5
                // times with 200 ms pauses, which waits about 1 second at most; a missing folder
                // holds no file.
                for (int i = 0; boxFolder != null && i < 5; i++)
                {
                    boxItem = Explorer.RequestSubItemMini(boxFolder, "file", fileName);
                    if (boxItem != null)
                        break;
                    Thread.Sleep(200);
                }
                if (boxItem == null)
                {
                    message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
                    return false;
                }
                // The file's details are fetched with the same bounded retry, up to 5 tries with
                // 200 ms pauses, because a just-found item may not return them yet.
                BoxFileInfo fileInfo = null;
                for (int i = 0; i < 5; i++)
                {
                    fileInfo = Explorer.RequestFileInfo(boxItem.Id);
                    if (fileInfo != null)
                        break;
                    Thread.Sleep(200);
                }
                if (fileInfo == null)
                {
                    message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
                    return false;
                }
                // Only the size is compared. A remote 1024 bytes against a local 1000 fails, and a
                // reply without a size also counts as a failure rather than a pass.
                if (fileInfo.Size.HasValue)
                {
                    if (fileInfo.Size.Value != localFile.Length)
                    {
                        message = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, remotePath, localFile.Name);
                        return false;
                    }
                }
                else
                {
                    message = LocalStrings.ErrorGettingFileSize;
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new DestinationException(7009, LocalStrings.BoxDestinationException, ex);
            }
            // An empty message marks success; every failure path above sets a non-empty one.
            message = string.Empty;
            return true;
        }

        #region Handlers

        /// <summary>
        /// Two cases. If no id is stored, or the stored path differs from the configured one, the
        /// root is resolved from the configured path and both are saved. Otherwise the stored id is
        /// fetched, rebuilt from the configured path if gone, and then checked against that path.
        /// </summary>
        private void OnConnectionConnected(object sender, EventArgs e)
        {
            var config = Destination.Configuration as BoxcomDestinationConfiguration;
            // For example, a stored path "Backups" and config.Path "Backups/Daily" differ, so the
            // first branch resolves the folder again instead of trusting the stored id.
            if (string.IsNullOrEmpty(BackupFolderId) || BackupFolderPath != config.Path)
            {
                //Backup destination path was changed or is not identified otherwise
                string backupPath = config.Path;
                var rootFolder = Explorer.RequestRootFolder();
                if (string.IsNullOrEmpty(backupPath))
                {
                    BackupFolderInfo = rootFolder;
                }
                else
                {
                    var paths = backupPath.Split(PathSeparators);
                    // The lookup is tried first, and folders are created only if some part of the
                    // path is missing.
                    BackupFolderInfo = Explorer.RequestFolderMini(rootFolder, paths) ?? Explorer.CreateFolder(rootFolder, paths);
                }
                // A null path is stored as empty, which makes the setter delete the key rather
                // than save it.
                BackupFolderPath = backupPath ?? string.Empty;
                BackupFolderId = BackupFolderInfo.Id;
            }
            else
            {
                var rootFolder = Explorer.RequestRootFolder();
                BoxFolderMiniInfo folder = Explorer.RequestFolder(BackupFolderId);
                if (folder == null)
                {
                    var backupPath = config.Path;
                    if (string.IsNullOrEmpty(backupPath))
                        folder = rootFolder;
                    else
                    {
                        var paths = backupPath.Split(PathSeparators);
                        folder = Explorer.CreateFolder(rootFolder, paths);
                    }
                }
                // Checks that the folder found by id still lies at the configured path. The names
                // in PathCollection, for example "A" and "B", are joined with '/' into "A/B" and
                // compared with config.Path ignoring case. If they differ, the configured path is
                // found or built again.
                if (folder.Id != rootFolder.Id && folder.PathCollection != null && !string.IsNullOrEmpty(config.Path))
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var name in folder.PathCollection.Entries)
                    {
                        if (sb.Length > 0)
                            sb.Append(PathSeparators[0]);
                        sb.Append(name.Name);
                    }
                    if (!sb.ToString().Equals(config.Path, StringComparison.InvariantCultureIgnoreCase))
                        folder = Explorer.CreateFolder(rootFolder, config.Path.Split(PathSeparators));
                }
                BackupFolderInfo = folder;
            }
        }

        private void OnConnectionDisconnected(object sender, EventArgs e)
        {
            // Both are cleared, so BackupFolderInfo stays null until the next connect, and the
            // next Explorer access builds a new explorer from the then-current provider.
            BackupFolderInfo = null;
            Explorer = null;
        }

        #endregion

        /// <summary>
        /// Set only by the connect handler; it is null before the first connection and after a
        /// disconnect.
        /// </summary>
        protected BoxFolderMiniInfo BackupFolderInfo { get; private set; }

        #region Ext data

        /// <summary>
        /// Persisted through the configuration so that it outlives this object. Reading returns an
        /// empty string when the key is absent, and saving a null or empty value deletes the key.
        /// </summary>
        protected string BackupFolderPath
        {
            get
            {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                var result = configurationInfo.LoadExternalCommonData(BackupPathExtData, string.Empty);
                return result;
            }
            private set
            {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                if (string.IsNullOrEmpty(value))
                    configurationInfo.DeleteExternalCommonData(BackupPathExtData);
                else configurationInfo.SaveExternalCommonData(BackupPathExtData, value);
            }
        }

        /// <summary>
        /// Same storage rules as BackupFolderPath. The connect handler reuses this id to fetch the
        /// root folder directly instead of walking the path.
        /// </summary>
        protected string BackupFolderId
        {
            get
            {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                var result = configurationInfo.LoadExternalCommonData(BackupFolderIdExtData, string.Empty);
                return result;
            }
            private set
            {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                if (string.IsNullOrEmpty(value))
                    configurationInfo.DeleteExternalCommonData(BackupFolderIdExtData);
                else configurationInfo.SaveExternalCommonData(BackupFolderIdExtData, value);
            }
        }
        #endregion

        #region Explorer

        /// <summary>
        /// Volatile so the unlocked first null check in the getter sees a value written under the
        /// lock by another thread.
        /// </summary>
        private volatile BoxExplorer _explorer;
        private readonly object _syncRoot;

        /// <summary>
        /// Double-checked locking creates at most one explorer per non-null provider. While the
        /// provider is null, null is returned and nothing is cached, so a later access tries again.
        /// </summary>
        protected BoxExplorer Explorer
        {
            get
            {
                if (_explorer == null)
                {
                    lock (_syncRoot)
                    {
                        if (_explorer == null)
                        {
                            var connection = Destination.Connection as BoxcomDestinationConnection;
                            var provider = connection.Provider;

                            _explorer = provider == null ? null : new BoxExplorer(provider);
                        }
                    }
                }
                return _explorer;
            }
            // The lock is taken only when the reference actually changes; setting the same
            // instance again does nothing.
            set
            {
                if (!ReferenceEquals(_explorer, value))
                {
                    lock (_syncRoot)
                    {
                        _explorer = value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Looks the logger up again on every access instead of caching it.
        /// </summary>
        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        /// <summary>
        /// Prefixes the destination name. For example, name "Offsite" and text "a/b.zip" give
        /// "Offsite:a/b.zip".
        /// </summary>
        public override string GetDestinationTextToLog(string destinationText)
        {
            string dump = string.Format("{0}:{1}", Destination.Name, destinationText);
            return dump;
        }

        /// <summary>
        /// Both separators are accepted when splitting paths; the first one, '/', is the one used
        /// when joining the names in the connect handler.
        /// </summary>
        private static readonly char[] PathSeparators = new[] { '/', '\\' };
    }
}
