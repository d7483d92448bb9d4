/*
 * Maps the backup destination's folder and file operations onto a Dropbox account. Every operation
 * first joins the caller's relative path onto the configured base folder from GetPath, whose
 * separators are normalized to '/' and cached between calls. Existence checks use a folder-info
 * request when an OAuth2 token is configured and fall back to the Dropbox search API otherwise.
 * Uploads always go through an OAuth2 FileUploadRequest with chunk retries and a free-space check;
 * when no token is configured, one is obtained from the OAuth1 session for that upload and
 * disabled afterwards. Failures surface as DestinationException with a MessageCodes value, or with
 * code 512 and the API-closed message once the current UTC time reaches
 * ServiceConnection.Api1ClosedAt.
 */
using Net.Tortevik.Destination.Core;
using NLog;
using Spring.Social.Dropbox.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.Destination.Dropbox.Resources;
using Net.Tortevik.Destination.Dropbox.Business;
using BusinessStrings = Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings;

namespace Net.Tortevik.Destination.Dropbox
{
    /// <summary>
    /// The code reaches the destination's connection and configuration through 'as' casts, so it
    /// expects them to be DropboxDestinationConnection and DropboxDestinationConfiguration.
    /// </summary>
    public class DropboxDestinationFiles : DestinationFilesBase
    {
        #region Fields

        /// <summary>
        /// The raw configured path last seen by GetPath. It is compared on each call to detect a
        /// configuration change.
        /// </summary>
        private string _storePath;
        /// <summary>
        /// The normalized form of _storePath, which GetPath returns while the configured path stays
        /// the same.
        /// </summary>
        private string _updatedPath;

        #endregion

        /// <summary>
        /// Subscribes to OnConnected so that the base folder is ensured on each connect. If the
        /// connection is already active, the event has already passed, so the handler is run
        /// directly once.
        /// </summary>
        public DropboxDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
            var conn = destination.Connection as DropboxDestinationConnection;
            conn.OnConnected += OnConnected;
            if (conn.IsActive)
            {
                OnConnected(conn, EventArgs.Empty);     
            }
        }

        /// <summary>
        /// Performs path separators set initialization.
        /// </summary>
        protected override char[] DoGetPathSeparator()
        {
            // The order matters: GetPath keeps the first entry, '/', as the canonical separator
            // and replaces every later entry with it.
            return new[] { '/', '\\' };
        }

        protected override bool DoIsFolderExists(string path)
        {
            var log = Log;

            log.Debug("{0}. Path: \"{1}\"", "DoIsFolderExists",
                path);

            // An empty combined path is the account root, which is reported as existing without
            // any request.
            path = CombinePaths(GetPath(), path);

            if (string.IsNullOrEmpty(path))
                return true;

            var configuration = GetDropboxConfiguration();
            var token = configuration.Auth2Token;

            bool isExists;

            // A configured OAuth2 access token selects the folder-info request; without one, the
            // search fallback below is used.
            var oauth2 = token?.AccessToken;

            if (!string.IsNullOrEmpty(oauth2))
            {
                log.Trace("{0}. Requesting the folder information...", "DoIsFolderExists");

                var client = new DropboxClient(token.ToTokenInfo);
                var request = new FolderInfoRequest(path); 
                var response = request.Request(client);
                
                // The path counts only if the response carries data that is a directory. A file at
                // that path, or no data, gives false.
                isExists = response.Data != null && response.Data.IsDir;
            }
            else
            {
                // The fallback searches the parent folder for the last name segment.
                var dirName = ExtractFilePath(path);
                var folderName = ExtractFileName(path);

                if (string.IsNullOrEmpty(folderName))
                {
                    // A path ending in a separator has no last segment, so '*' is searched
                    // instead.
                    folderName = "*";
                }

                log.Trace("{0}. Searching the folder... InFolder: \"{1}\"; FolderName: \"{2}\"", "DoIsFolderExists",
                    dirName, folderName);

                // search the list of foldersInfo available on Dropbox for this folder
                try
                {
                    IList<Entry> searchEntries = GetDropboxConnection().Dropbox.Search(dirName, folderName);

                    log.Trace("{0}. Data items have received. Selecting a folder... Count: \"{1}\"", "DoIsFolderExists",
                        searchEntries.Count);

                    // check if this folder already exists
                    isExists = searchEntries.Any(x => x.IsDirectory);
                }
                catch (Exception ex)
                {
                    // Once the current UTC time is at or after ServiceConnection.Api1ClosedAt, any
                    // failure is reported with code 512 and the API-closed message. Before that,
                    // the operation-specific code is used. The same mapping is repeated in the
                    // other operations.
                    if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                    {
                        throw new DestinationException(512,
                            BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                    }

                    throw new DestinationException(MessageCodes.FolderExistsError, 
                        LocalStrings.DropboxExceptionMessage, ex);
                }
            }

            log.Debug("{0}. Return: \"{1}\"",
                "DoIsFolderExists", isExists);

            return isExists;
        }

        protected override bool DoIsFileExists(string path)
        {
            // The path is combined before it is split, so the searched folder includes the base
            // path.
            path = CombinePaths(GetPath(), path);

            var dirName = ExtractFilePath(path);
            var fileName = ExtractFileName(path);

            IDropbox dropbox = GetDropboxConnection().Dropbox;
            // search the list of files available on Dropbox for this file
            try
            {
                // The search matches parts of names and looks in subfolders too: only the hit at the
                // file's own path counts.
                IList<Entry> searchEntries = dropbox.Search(dirName, fileName);
                var entry = searchEntries.FirstOrDefault(x => IsPathOf(x, path));
                // check if this file already exists
                if (entry != null)
                {
                    // A matching hit that is a folder yields false. No matching hit falls through
                    // to the false at the end.
                    return !entry.IsDirectory;
                }
            }
            catch (Exception ex)
            {
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.FileExistsError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }

            return false;
        }

        protected override void DoCreateFolder(string path)
        {
            var log = Log;
            log.Debug("{0}. Path: \"{1}\"", "DoCreateFolder",
                path);

            IDropbox dropbox = GetDropboxConnection().Dropbox;
            try
            {
                // DoIsFolderExists receives the relative path because it adds the base path
                // itself. The path is combined only after the check; combining it first would
                // prefix the base path twice.
                if (!DoIsFolderExists(path))
                {
                    path = CombinePaths(GetPath(), path);

                    log.Trace("{0}. Creating the folder... FullPath: \"{1}\"", "DoCreateFolder",
                        path);

                    // create new folder
                    dropbox.CreateFolder(path);
                }
                else
                {
                    log.Trace("{0}. The folder already exists. Path: \"{1}\"", "DoCreateFolder",
                        path);
                }
            }
            catch (DropboxApiException ex)
            {
                // Both catch blocks map the error the same way. This one only adds the API error
                // detail to the log.
                log.ErrorException(string.Format("{0}. Error: \"{1}\"", "DoCreateFolder", ex.Error), ex);

                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.CreateFolderError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
            catch (Exception ex)
            {
                log.ErrorException(string.Format("{0}", "DoCreateFolder"), ex);

                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.CreateFolderError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
        }

        protected override void DoUploadFile(FileInfo localFile, string remotePath)
        {
            var log = Log;
            log.Debug("{0}. LocalFile: \"{1}\"; RemotePath: \"{2}\"", "DoUploadFile",
                localFile.FullName, remotePath);

            var dropboxConnection = GetDropboxConnection();
            var remotePathFull = CombinePaths(GetPath(), remotePath);

            var dropboxConfiguration = Destination.Configuration as DropboxDestinationConfiguration;
            var auth2Token = dropboxConfiguration.Auth2Token;
            
            // The attempt counter is shared by both handlers below and counts retries since the
            // last progress.
            var attempt = 0;

            EventHandler<FileTransferErrorEventArgs> errorHandler = (sender, args) =>
            {
                // A failed chunk is retried up to 8 times. With integer division the pause is 0,
                // 1000, 2000, 2000, 3000, 4000, 4000 and 5000 ms for attempts 1 to 8. Attempt 9
                // sets Error.
                if (++attempt > 8)
                {
                    log.Error("{0}. Can't upload file. Attempts exceeded. File: \"{1}\"; FileLength: \"{2}\"; FilePosition: \"{3}\"; Attempt: \"{4}\"",
                        "DoUploadFile", localFile.FullName, args.Size, args.Position, attempt);

                    args.Action = ErrorAction.Error;
                }
                else
                {
                    var pause = 1000 * ((attempt * 2) / 3);

                    log.Warn("{0}. Exception on uploading a file chunk. Trying again... File: \"{1}\"; FileLength: \"{2}\"; FilePosition: \"{3}\"; Attempt: \"{4}\"; Pause: \"{5}\"",
                        "DoUploadFile", localFile.FullName, args.Size, args.Position, attempt, pause);

                    Thread.Sleep(pause);

                    args.Action = ErrorAction.Retry;
                }
            };

            var filePos = (long) 0;

            EventHandler<FileTransferProgressEventArgs> progressHandler = (sender, args) =>
            {
                // When the transfer position moves, the failure count is reset to zero. The limit
                // of 8 therefore applies to consecutive failures at one position, not to the whole
                // file.
                if (args.Position != filePos)
                {
                    filePos = args.Position;
                    attempt = 0;
                }
            };

            try
            {
                var dropbox = dropboxConnection.Dropbox;

                // A configured OAuth2 token is used directly. Otherwise, a temporary token is
                // obtained first and disabled after the upload.
                if (!string.IsNullOrEmpty(auth2Token?.AccessToken))
                {
                    log.Trace("{0}. OAuth2 token is alaready exist. AccessTokenLen: \"{1}\"; TokenType: \"{2}\"",
                        "DoUploadFile", auth2Token.AccessToken.Length, auth2Token.TokenType);

                    var request = new FileUploadRequest(localFile.FullName, remotePathFull);

                    request.FileTransferError += errorHandler;
                    request.FileTransferProgress += progressHandler;

                    var client = new DropboxClient(() => auth2Token.ToTokenInfo());

                    Exception spaceCheckingException;
                    // Free space is checked before any data is sent. A shortage is raised with the
                    // checker's exception as the inner exception.
                    if (!CheckFileBeforeUploading(localFile, client, out spaceCheckingException))
                    {
                        throw new DestinationException(MessageCodes.SpaceCheckError, "Destination error", spaceCheckingException, false);
                    }

                    var uploadResponse = request.Request(client);

                    if (uploadResponse.Data == null)
                    {
                        log.Warn("{0}. Response data is null (1)", "DoUploadFile");
                    }

                    // Missing response data is only logged. The upload fails only when the
                    // returned size differs from the local file length.
                    if (uploadResponse.Data != null && uploadResponse.Data.Bytes != localFile.Length)
                    {
                        var errorMessage = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, 
                            remotePath, localFile.Name);

                        throw new DestinationException(MessageCodes.VerifyFilesError, errorMessage, true);
                    }
                }
                else
                {
                    log.Trace("{0}. Requesting OAuth2 token...", "DoUploadFile");

                    // The token comes from the OAuth1 session of the current connection. The
                    // client below reads it through the lambda.
                    auth2Token = DropboxAuthorization.GetTokenFromOAuth1(dropbox);

                    Log.Trace("{0} OAuth2 token has been retrieved. AccessTokenLen: \"{1}\"; TokenType: \"{2}\"",
                        "DoUploadFile", string.IsNullOrEmpty(auth2Token.AccessToken) ? 0 : auth2Token.AccessToken.Length, auth2Token.TokenType);

                    var client = new DropboxClient(() => auth2Token.ToTokenInfo());

                    Exception spaceCheckingException;
                    if (!CheckFileBeforeUploading(localFile, client, out spaceCheckingException))
                    {
                        throw new DestinationException(MessageCodes.SpaceCheckError, "Destination error", spaceCheckingException, false);
                    }

                    try
                    {
                        Log.Trace("{0}. Uploadgin the local file...", "DoUploadFile");

                        var request = new FileUploadRequest(localFile.FullName, remotePathFull);

                        request.FileTransferError += errorHandler;
                        request.FileTransferProgress += progressHandler;
                        
                        var uploadResponse = request.Request(client);

                        if (uploadResponse.Data == null)
                        {
                            log.Warn("{0}. Response data is null (2)", "DoUploadFile");
                        }

                        if (uploadResponse.Data != null && uploadResponse.Data.Bytes != localFile.Length)
                        {
                            var errorMessage = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1,
                                remotePath, localFile.Name);

                            throw new DestinationException(MessageCodes.VerifyFilesError, errorMessage, true);
                        }
                    }
                    finally
                    {
                        // This runs whether the upload succeeded or threw, so the token obtained
                        // at the start of this branch is disabled in both cases.
                        Log.Trace("{0}. Disabling current OAuth2 token...", "DoUploadFile");

                        var request = new DisableTokenRequest();

                        request.Request(client);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorException(string.Format("{0}. Exception", "DoUploadFile"), ex);
                // DestinationExceptions raised above, such as the space or size errors, are
                // rethrown unchanged so that their codes are not replaced by UploadFileError.
                if (ex is DestinationException) throw;

                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.UploadFileError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
        }

        /// <summary>
        /// Computes free space as Quota minus (Normal plus Shared) and rejects files at least that
        /// large. For example, a quota of 2000, normal 1200 and shared 300 leave 500: a 500-byte
        /// file fails and a 499-byte file passes.
        /// </summary>
        private bool CheckFileBeforeUploading(FileInfo file, DropboxClient client, out Exception exception)
        {
            var accountInfoRequest = new AccountInfoRequest();
            var accountInfoResponse = accountInfoRequest.Request(client);

            var accountInfo = accountInfoResponse.Data;

            if (accountInfo?.QuotaInfo != null)
            {
                var quota = accountInfo.QuotaInfo;

                var freeSpace = quota.Quota - (quota.Normal + quota.Shared);

                Log.Trace("{0}. File: \"{1}\"; Quota: \"{2}\"; Normal: \"{3}\"; Shared: \"{4}\"; FreeSpace: \"{5}\"; FileLength: \"{6}\"",
                    "CheckFileBeforeUploading", file.FullName, quota.Quota, quota.Normal, quota.Shared, freeSpace, file.Length);

                if (file.Length >= freeSpace)
                {
                    exception = new InvalidOperationException(string.Format("Can't upload \"{0}\" file onto Dropbox destination. File length: \"{1}\"; Free space: \"{2}\".",
                        file.FullName, file.Length, freeSpace));
                }
                else
                {
                    exception = null;
                }

            }
            else
            {
                // Without account or quota data, no limit is known and the check passes.
                exception = null;
            }

            return exception == null;
        }
        

        protected override void DoDeleteFile(string remotePath)
        {
            IDropbox dropbox = GetDropboxConnection().Dropbox;

            // Only the combined path is deleted. The call is not preceded by an existence check.
            var remotePathFull = CombinePaths(GetPath(), remotePath);

            try
            {
                dropbox.Delete(remotePathFull);
            }
            catch (Exception ex)
            {
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.DeleteFileError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
        }

        /// <summary>
        /// Returns false for this destination. DoVerifyFile below still compares remote and local
        /// sizes when it is called.
        /// </summary>
        public override bool IsNeedToVerifyFile
        {
            get
            {
                return false;
            }
        }

        protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
        {
            IDropbox dropbox = GetDropboxConnection().Dropbox;

            var result = new List<IRemoteFileInfo>();
                        
            // The base path is added first, so an empty path lists the configured base folder.
            path = CombinePaths(GetPath(), path);

            if (string.IsNullOrEmpty(searchPattern))
            {
                // An empty pattern becomes '*' so that IsFitMask receives a usable mask.
                searchPattern = "*";
            }

            try
            {
                // The root and every folder are filtered by the pattern alike.
                var filesInfo = dropbox.GetMetadata(path).Contents.Where(
                                x => IsFitMask(ExtractFileName(x.Path), searchPattern));
                // Each matching entry is converted by ConvertFileInfo, which keeps directories and
                // files apart.
                result.AddRange(filesInfo.Select(ConvertFileInfo));
            }
            catch (Exception ex)
            {
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.SearchFilesError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }

            return result.ToArray();
        }

        /// <summary>
        /// The remote file is located by search, just as in DoIsFileExists. The message is empty on
        /// success and otherwise explains the failure.
        /// </summary>
        protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
        {
            IDropbox dropbox = GetDropboxConnection().Dropbox;

            remotePath = CombinePaths(GetPath(), remotePath);

            var dirName = ExtractFilePath(remotePath);
            var fileName = ExtractFileName(remotePath);

            try
            {
                IList<Entry> searchEntries = dropbox.Search(dirName, fileName);
                // Of the matches, only the one at the file's own path counts; without it the file is
                // reported as not found.
                var remoteFile = searchEntries.FirstOrDefault(x => IsPathOf(x, remotePath));
                if (remoteFile != null)
                {
                    // Only byte counts are compared. For example, a remote size of 1024 against a
                    // local length of 1000 fails and fills the message with both sizes.
                    var result = remoteFile.Bytes == localFile.Length;
                    message = result ? string.Empty :
                        string.Format(LocalStrings.FileSizeNotEqualsMessage, 
                        remoteFile.Bytes, localFile.Length);

                    return result;
                }
                message = string.Format(LocalStrings.RemoteFileNotFoundMessage, remotePath);
                return false;
            }
            catch (Exception ex)
            {
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                {
                    throw new DestinationException(512,
                        BusinessStrings.DropboxApi1ClosedErrorMessage, ex, false);
                }

                throw new DestinationException(MessageCodes.VerifyFilesError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
        }

        #region Private implementation

        /// <summary>
        /// A directory keeps its full path and has an empty name. A file is split into its parent
        /// path and its name.
        /// </summary>
        private IRemoteFileInfo ConvertFileInfo(Entry dropBoxFileEntry)
        {
            var resultFileInfo = new DefaultRemoteFileInfo();
            if (dropBoxFileEntry.IsDirectory)
            {
                resultFileInfo.Path = dropBoxFileEntry.Path;
                resultFileInfo.Name = string.Empty;
                resultFileInfo.Type = FileType.Dir;
            }
            else
            {
                resultFileInfo.Path = ExtractFilePath(dropBoxFileEntry.Path);
                resultFileInfo.Name = ExtractFileName(dropBoxFileEntry.Path);
                resultFileInfo.Type = FileType.File;
            }
            // Both timestamps are taken from the entry's modified date, so the created and updated
            // times are always equal here.
            resultFileInfo.Attributes = new DefaultRemoteFileAttributes
            {
                CreatedDateTime = dropBoxFileEntry.ModifiedDate,
                UpdatedDateTime = dropBoxFileEntry.ModifiedDate
            };
            return resultFileInfo;
        }      

        /// <summary>
        /// Prefixes the text with the destination's display name and a colon, giving
        /// "&lt;name&gt;:&lt;text&gt;".
        /// </summary>
        public override string GetDestinationTextToLog(string destinationText)
        {
            return string.Format("{0}:{1}", Resources.LocalStrings.DestinationName, destinationText);
        }

        /// <summary>
        /// An empty GetPath means the account root, which needs no folder. Otherwise,
        /// DoCreateFolder with an empty relative path creates the base folder if it is missing.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(GetPath()))
            {
                DoCreateFolder(string.Empty);
            }
        }

        /// <summary>
        /// Whether the search hit is at the path, compared as the search answers it ("/" before the
        /// path) and ignoring case, as Dropbox does.
        /// </summary>
        private static bool IsPathOf(Entry entry, string path)
        {
            return string.Equals(entry.Path, "/" + path, StringComparison.OrdinalIgnoreCase);
        }

        private DropboxDestinationConnection GetDropboxConnection()
        {
            // The 'as' cast returns null when the connection is of another type.
            return Destination.Connection as DropboxDestinationConnection;
        }

        private DropboxDestinationConfiguration GetDropboxConfiguration()
        {
            return Destination.Configuration as DropboxDestinationConfiguration;
        }

        /// <summary>
        /// Returns the configured path with every '\' replaced by '/'. For example, "Backups\Daily"
        /// becomes "Backups/Daily". The result is recomputed only when the configured value
        /// changes. Null or empty is returned unchanged.
        /// </summary>
        internal string GetPath()
        {
            var configuration = GetDropboxConfiguration();
            var path = configuration.Path;
            if (!string.IsNullOrEmpty(path))
            {
                if (path != _storePath)
                {
                    var separators = PathSeparator;
                    for (var i = 1; i < separators.Length; i++)
                    {
                        path = path.Replace(separators[i], separators[0]);
                    }
                    // The raw value is stored, not the normalized one, so the comparison above
                    // matches on the next call.
                    _storePath = configuration.Path;
                    _updatedPath = path;
                }
                else
                {
                    path = _updatedPath;
                }
            }
            return path;
        }

        internal string GetFullPath()
        {
            // The app-folder root is built from the resource strings, and the normalized base path
            // is joined under it.
            var folderRoot = string.Format(LocalStrings.DropboxAppFolder0,
                LocalStrings.DropboxAppFolderName);
            
            var path = GetPath();

            return CombinePaths(folderRoot, path);
        }

        /// <summary>
        /// Each access asks NLog for the logger of the current class.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
