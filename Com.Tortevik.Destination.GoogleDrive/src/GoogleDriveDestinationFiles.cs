/*
 * Maps the backup destination's file operations onto Google Drive v2 requests, all rooted at one
 * backup folder. Each Do* override calls a Gd* helper and wraps any failure in a
 * DestinationException with an operation-specific code. The Gd* helpers walk paths one folder
 * title at a time with Drive queries, create missing folders on demand, and upload files in
 * chunks. Connection events manage the shared state: connecting resolves and saves the backup
 * folder id, disconnecting clears it, and a new authorization also drops the cached account data,
 * root folder and path cache. Folder lookups and folder creation share one dictionary cache keyed
 * by start folder id and raw path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.GData.Client;
using NLog;
using System.IO;
using System.Net;
using Com.Tortevik.Destination.GoogleDrive.Resources;
using Net.Tortevik.Destination.Core;
using File = Google.Apis.Drive.v2.Data.File;

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveDestinationFiles : DestinationFilesBase
    {
        #region Контанты

        /// <summary>
        /// Field names used in Drive v2 search queries. Every query here combines title or mimeType
        /// filters with trashed=false and a parent id, so trashed items and items in other folders
        /// are never matched.
        /// </summary>
        private const string SearchParamTitle = "title";
        private const string SearchParamMimeType = "mimeType";
        private const string SearchParamTrashed = "trashed";
        private const string SearchParamParents = "parents";

        const string DriveFileKindType = "drive#file";
        const string FolderMimeType = "application/vnd.google-apps.folder";
        const string BackupFileMimeType = "application/octet-stream";

        /// <summary>
        /// Keys under which the backup folder id and the configured path it was resolved from are
        /// saved in the configuration's external common data. OnConnected compares the saved path
        /// with the current one to decide whether the saved id can be reused.
        /// </summary>
        private const string ExtParamBackupFolderId = "Files.BackupId";
        private const string ExtParamBackupFolderPath = "Files.BackupPath";

        #endregion

        #region Поля

        /// <summary>
        /// Maps "startFolderId/rawPath" to the Drive folder found or created for that path. It is
        /// created lazily by FileCache and emptied only when authorization changes.
        /// </summary>
        private Dictionary<string, File> _fileCache;        
        private About _about;
        private File _rootFolder;

        #endregion

        #region Конструктор

        public GoogleDriveDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
            var connection = destination.Connection as GoogleDriveDestinationConnection;
            connection.OnConnected += OnConnected;
            connection.OnDisconnected += OnDisconnected;
            connection.OnInitializeAuthorization += OnInitializeAuthorization;

            // When the connection is already active, the connect handler is run at once, so
            // BackupFolder is set even though the Connected event was raised before this object
            // subscribed.
            if (connection.IsActive)
                OnConnected(connection, EventArgs.Empty);
        }

        #endregion

        #region Переопределения

        /// <summary>
        /// Both separators are accepted, so a path such as "a\\b/c" splits into the folders a and b
        /// and the name c.
        /// </summary>
        protected override char[] DoGetPathSeparator()
        {
            return new[] { '/', '\\' };
        }

        /// <summary>
        /// An empty path resolves to BackupFolder itself, so the result is true whenever a backup
        /// folder is set. A null BackupFolder makes the helper throw ArgumentNullException, which
        /// is wrapped like every other failure. The other Do* overrides follow the same
        /// wrap-and-rethrow pattern.
        /// </summary>
        protected override bool DoIsFolderExists(string path)
        {
            File file;
            try
            {
                file = GdGetFolderByPath(BackupFolder, path);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.FolderExistsError, LocalStrings.GoogleDriveDestinationException, exc);
            }

            return file != null;
        }

        /// <summary>
        /// An empty path makes GdGetFileByPath return null, so the result is false rather than an
        /// error.
        /// </summary>
        protected override bool DoIsFileExists(string path)
        {
            File file;
            try
            {
                file = GdGetFileByPath(BackupFolder, path);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.FileExistsError, LocalStrings.GoogleDriveDestinationException, exc);
            }

            return file != null;
        }

        /// <summary>
        /// Intermediate folders are created as well, and folders that already exist are reused, so
        /// repeating the call for the same path creates nothing new.
        /// </summary>
        protected override void DoCreateFolder(string path)
        {
            try
            {
                GdCreateFolderByPath(BackupFolder, path);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.CreateFolderError, LocalStrings.GoogleDriveDestinationException, exc);
            }
        }

        /// <summary>
        /// The multiplier starts from the configuration and is passed by ref, so GdUploadFile can
        /// fill it in when it is null and the retry loop can shrink it. Only cancelled requests are
        /// retried. Each retry cuts the multiplier to two thirds with integer division, so 8
        /// becomes 5, then 3, 2, 1 and finally 0, at which point the cancellation is rethrown.
        /// </summary>
        protected override void DoUploadFile(FileInfo localFile, string remotePath)
        {
            var config = (GoogleDriveDestinationConfiguration)Destination.Configuration;
            var chunkSizeMultiplier = config.ChunkSizeMultiplier;

            try
            {
                while (true)
                {
                    try
                    {
                        GdUploadFile(BackupFolder, remotePath, localFile, ref chunkSizeMultiplier);

                        break;
                    }
                    catch (WebException exc)
                    {
                        // A cancellation with no multiplier cannot be retried with a smaller
                        // chunk. This happens when the failure comes before GdUploadFile sets the
                        // multiplier, for example during the quota check.
                        if (exc.Status == WebExceptionStatus.RequestCanceled)
                        {
                            if (!chunkSizeMultiplier.HasValue) throw;

                            // Multiplying before dividing keeps the integer result at two thirds:
                            // 5 * 2 = 10, and 10 / 3 = 3.
                            chunkSizeMultiplier = chunkSizeMultiplier.Value * 2;
                            chunkSizeMultiplier = chunkSizeMultiplier.Value / 3;
                            if (chunkSizeMultiplier.Value == 0) throw;

                            Destination.Logger.LogWarning(exc);
                            Destination.Logger.LogWarning("Trying again...");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception exc)
                    {
                        if (exc.Message.StartsWith("The request was aborted: The request was canceled"))
                        {
                            if (!chunkSizeMultiplier.HasValue) throw;

                            chunkSizeMultiplier = chunkSizeMultiplier.Value * 2;
                            chunkSizeMultiplier = chunkSizeMultiplier.Value / 3;
                            if (chunkSizeMultiplier.Value == 0) throw;

                            Destination.Logger.LogWarning(exc);
                            Destination.Logger.LogWarning("Trying again...");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The hint is logged only when three things hold: the access token's expiry time
                // has passed, an issue time is known, and the error text reports invalid
                // credentials. A null state or a null expiry makes the lifted comparison false, so
                // no hint is logged in those cases.
                var connection = Destination.Connection as GoogleDriveDestinationConnection;
                var now = DateTime.Now;
                var state = connection.AuthorizationState;

                if (state?.AccessTokenExpirationUtc?.ToLocalTime() < now && 
                    state.AccessTokenIssueDateUtc.HasValue &&
                    exc.Message.Contains("Invalid Credentials"))
                {
                    // если ошибка возникла из за истёкшего времени токена, выводим подсказку

                    var megabytes = BytesSent / GoogleDriveConfigurationInfo.Mb;
                    // BytesSent holds the bytes reported by the last progress event. With 300 Mb
                    // sent, the suggestion is formatted with 300 and 225, which is 75% truncated
                    // to an int.
                    if (megabytes > 0)
                    {
                        var suggestion = string.Format(LocalStrings.SplitArchivesSuggestion, megabytes, (int)((double)megabytes * .75));
                        Destination.Logger.LogWarning(suggestion);
                    }
                }

                // The final flag passed to DestinationException is false exactly when the message
                // mentions "Invalid Credentials", and true for every other failure.
                throw new DestinationException(MessageCodes.UploadFileError, LocalStrings.GoogleDriveDestinationException, exc,
                    !exc.Message.Contains("Invalid Credentials"));
            }
        }

        /// <summary>
        /// Deleting a path that does not exist is a silent no-op, because GdDeleteFileByPath only
        /// deletes when the lookup finds a file.
        /// </summary>
        protected override void DoDeleteFile(string remotePath)
        {
            try
            {
                GdDeleteFileByPath(BackupFolder, remotePath);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.DeleteFileError, LocalStrings.GoogleDriveDestinationException, exc);
            }
        }

        /// <summary>
        /// The helper builds a List, so ToArray copies the results into an array and returns
        /// nothing lazily evaluated.
        /// </summary>
        protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
        {
            IEnumerable<IRemoteFileInfo> foundFiles;
            try
            {
                foundFiles = GdSearchFiles(BackupFolder, path, searchPattern);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.SearchFilesError, LocalStrings.GoogleDriveDestinationException, exc);
            }

            return foundFiles.ToArray();
        }

        protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
        {
            try
            {
                return GdVerifyFileByPath(BackupFolder, remotePath, localFile, out message);
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.VerifyFilesError, LocalStrings.GoogleDriveDestinationException, exc);
            }
        }

        /// <summary>
        /// Prefixes the destination name with a colon, so for a destination named "Drive" the text
        /// "a/b.zip" becomes "Drive:a/b.zip".
        /// </summary>
        public override string GetDestinationTextToLog(string destinationText)
        {
            return $"{Destination.Name}:{destinationText}";
        }

        #endregion

        #region Вспомогательные методы

        private GoogleDriveDestinationConnection GetGoogleDriveConnection()
        {
            return Destination.Connection as GoogleDriveDestinationConnection;
        }        

        /// <summary>
        /// Создать удаленную директорию
        /// </summary>
        /// <param name="startFolder">Файл: начальная директория</param>
        /// <param name="path">Путь от начальной директории до создаваемой удалённой директории</param>
        /// <returns>Файл созданной директории</returns>
        private File GdCreateFolderByPath(File startFolder, string path)
        {
            // Returns startFolder unchanged for an empty path. Otherwise it walks each non-empty
            // segment, reuses the first non-trashed child folder with that title, and inserts a
            // new folder when none exists. Empty segments are skipped, so "/a//b" is handled like
            // "a/b".
            var config = GetConfiguration();

            var folder = startFolder;
            if (String.IsNullOrEmpty(path))
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn start folder: {folder.Title}");
                return folder;
            }

            var fileCache = FileCache;
            // This key format is shared with GdGetFolderByPath. A folder created here is therefore
            // found by a later lookup of the same path without any request.
            var cacheKey = $"{startFolder?.Id}/{path}";
            if (fileCache.ContainsKey(cacheKey))
            {
                var result = fileCache[cacheKey];
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn from cache: {result.Title}");
                return result;
            }

            var driveService = GetDriveService();
            var dirs = path.Split(PathSeparator);
            Destination.Logger.LogDebug($"{Destination.Name} \tCreate folder by path: {path}");

            foreach (var subFolder in dirs)
            {
                if (!string.IsNullOrEmpty(subFolder))
                {
                    var requestForList = driveService.Files.List();
                    // The title is escaped because it is embedded between single quotes in the
                    // query. The literal false is lower-cased because the query language expects
                    // "false", not "False".
                    requestForList.Q = $"{SearchParamTitle}='{EscapeQueryValue(subFolder)}'" +
                        $" and {SearchParamMimeType}='{FolderMimeType}'" +
                        $" and {SearchParamTrashed}={false.ToString(CultureInfo.InvariantCulture).ToLower()}" +
                        $" and '{folder.Id}' in {SearchParamParents}";

                    var fileList = requestForList.Fetch();

                    // If several folders share the title, the first item Drive returns is used.
                    var file = fileList.Items.FirstOrDefault();
                    if (file == null)
                    {
                        // The new folder's only parent is the folder reached so far, so it becomes
                        // the start point for the next segment.
                        var newSubFolder = new File()
                        {
                            Title = subFolder,
                            MimeType = FolderMimeType,
                            Parents = new List<ParentReference>()
                            {
                                new ParentReference() { ETag = folder.ETag, Id = folder.Id, IsRoot = false, SelfLink = folder.SelfLink }
                            }
                        };
                        var requestForInsert = driveService.Files.Insert(newSubFolder);

                        file = requestForInsert.Fetch();
                    }

                    folder = file;
                }
            }

            if (folder == null)
            {
                var exc = new InvalidOperationException($"Cannot create folder: {path}");
                if (config.TraceLog) Destination.Logger.LogError(exc);
                throw exc;
            }

            // Cache keys are the start folder's id and the raw path string, so the same path under
            // the root and under the backup folder stay apart. "a/b" and "a\\b" are cached as
            // separate entries, and a cached folder that is later deleted on the Drive side is
            // still returned.
            fileCache[cacheKey] = folder;
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn: {folder.Title}");
            return folder;
        }

        /// <summary>
        /// Получить удаленную директорию по пути
        /// </summary>
        /// <param name="startFolder">Файл: начальная директория</param>
        /// <param name="path">Путь к директории</param>
        /// <returns>Файл удаленной директории</returns>
        private File GdGetFolderByPath(File startFolder, string path)
        {
            // This performs a read-only walk with the same query as GdCreateFolderByPath, but it
            // stops at the first missing segment and returns null. A null result is never cached,
            // so a folder created later is still found.
            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tGet folder by path: \"{(String.IsNullOrEmpty(path) ? "<backup-folder>" : path)}\"");

            // The null check comes after the trace log and before the empty-path test, so a null
            // start folder throws even for an empty path.
            if (startFolder == null) throw new ArgumentNullException("startFolder");

            var folder = startFolder;
            if (String.IsNullOrEmpty(path))
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn the folder with \"{folder.Title}\" title");
                return folder;
            }

            var fileCache = FileCache;
            var cacheKey = $"{startFolder?.Id}/{path}";
            if (fileCache.ContainsKey(cacheKey))
            {
                var result = fileCache[cacheKey];
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn from cache: {result.Title}");
                return result;
            }

            var driveService = GetDriveService();
            var dirs = path.Split(PathSeparator);
            foreach (var subFolder in dirs)
            {
                if (!string.IsNullOrEmpty(subFolder))
                {
                    var requestForList = driveService.Files.List();
                    requestForList.Q = $"{SearchParamTitle}='{EscapeQueryValue(subFolder)}'" +
                        $" and {SearchParamMimeType}='{FolderMimeType}'" +
                        $" and {SearchParamTrashed}={false.ToString(CultureInfo.InvariantCulture).ToLower()}" +
                        $" and '{folder.Id}' in {SearchParamParents}";

                    var fileList = requestForList.Fetch();

                    folder = fileList.Items.FirstOrDefault();
                    if (folder == null) break;
                }
            }

            if (folder != null)
            {
                fileCache[cacheKey] = folder;
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn: {folder.Title}");
            }
            else
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tFolder not found. Return null");
            }

            return folder;
        }

        /// <summary>
        /// Получить папку
        /// </summary>
        /// <param name="id">Идентификатор папки</param>
        /// <returns>Файл удаленной директории</returns>
        private File GdGetFolderById(string id)
        {
            // Returns null instead of throwing when the id names a non-folder, a trashed folder,
            // or nothing at all (HTTP 404). OnConnected relies on this null to rebuild the backup
            // folder from its path. Other request errors propagate unchanged.
            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tGet folder by id: {id}");

            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            var driveService = GetDriveService();
            var requestForGet = driveService.Files.Get(id);
            try
            {
                var file = requestForGet.Fetch();
                if (file.MimeType != FolderMimeType)
                {
                    Destination.Logger.LogWarning($"{Destination.Name} \tFile \"{id}\" is not a folder");
                    file = null;
                }
                else if (file.Labels.Trashed.HasValue && file.Labels.Trashed.Value)
                {
                    Destination.Logger.LogWarning($"{Destination.Name} \tFolder \"{id}\" is trashed.");
                    file = null;
                }

                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn {(file != null ? file.Title : "null")}");
                return file;
            }
            catch (GoogleApiRequestException exc)
            {
                if (exc.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    Destination.Logger.LogWarning($"{Destination.Name} \t Folder \"{id}\" not found");
                    if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn null");
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves the folder part with GdGetFolderByPath, which uses the cache, and then queries
        /// by name for a non-folder item. The file lookup itself is never cached, so each call
        /// costs at least one request.
        /// </summary>
        private File GdGetFileByPath(File startFolder, string path)
        {
            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tGet file by path: {path}");

            // An empty path returns null before the null check on startFolder, so
            // GdGetFileByPath("") never throws.
            if (string.IsNullOrEmpty(path))
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn null");
                return null;
            }

            if (startFolder == null) throw new ArgumentNullException("startFolder");

            // получаем конечную папку
            var finalFolder = GdGetFolderByPath(startFolder, ExtractFilePath(path));
            if (finalFolder == null)
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn null file");
                return null;
            }

            var driveService = GetDriveService();
            var requestForList = driveService.Files.List();
            var fileName = ExtractFileName(path);

            requestForList.Q = $"{SearchParamTitle} = '{EscapeQueryValue(fileName)}'" +
                $" and {SearchParamMimeType} != '{FolderMimeType}'" +
                $" and {SearchParamTrashed} = {false.ToString(CultureInfo.InvariantCulture).ToLower()}" +
                $" and '{finalFolder.Id}' in {SearchParamParents}";

            var fileList = requestForList.Fetch();

            // Drive allows several items with the same title, so when duplicates exist only the
            // first returned item is seen by exists, delete and verify.
            var file = fileList.Items.FirstOrDefault();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tReturn file: {(file != null ? file.Title : "null")}");
            return file;
        }

        /// <summary>
        /// Загрузить файл в удалённую директорию
        /// </summary>
        /// <param name="startFolder">Файл: начальная директория</param>
        /// <param name="path">Путь к файлу в удаленной директории</param>
        /// <param name="localFile">Локальный файл</param>
        /// <param name="chunkSizeMultiplier">Множитель размера пакетов. 1 - 256 кб, 2 - 512 кб,...nnMb</param>
        /// <returns>Информация о загруженном файле</returns>
        private File GdUploadFile(File startFolder, string path, FileInfo localFile, ref int? chunkSizeMultiplier)
        {
            // The container folder is created if it is missing. The upload always inserts a new
            // Drive item; it never overwrites an existing file with the same name.
            if (startFolder == null) throw new ArgumentNullException("startFolder");
            if (localFile == null) throw new ArgumentNullException("localFile");
            if (!localFile.Exists) throw new FileNotFoundException("File not found", localFile.FullName);

            var log = Logger;
            log.Debug("GdUploadFile. StartFolder: \"{0}\"; Path: \"{1}\"; LocalFile: \"{2}\"", startFolder.Title, path, localFile.FullName);

            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tUpload file \"{localFile.FullName}\" to \"{path}\"");

            // если путь пустой, считать что загружаем в корень
            var uploadPath = String.IsNullOrEmpty(path) ? localFile.Name : path;

            // извлекаем путь к удалённой директории, в которую будем загружать файл
            var containerFolderPath = ExtractFilePath(uploadPath);

            // создаём или загружаем эту директорию
            var containerFolder = GdCreateFolderByPath(startFolder, containerFolderPath);

            // извлекаем имя создаваемого файла
            var remoteFilename = ExtractFileName(uploadPath);

            var driveService = GetDriveService();

            // получаем свободное место на диске
            var about = driveService.About.Get().Fetch();
            // The check is skipped when either quota value is missing or unparsable. Because the
            // comparison is >=, a file exactly equal to the free space is rejected: a total of
            // 15000 with 14000 used leaves 1000, and a 1000-byte file fails.
            if (!string.IsNullOrEmpty(about.QuotaBytesTotal) &&
                !string.IsNullOrEmpty(about.QuotaBytesUsedAggregate))
            {
                Int64 quotaBytesTotal, quotaBytesUsedAggregate;
                if (Int64.TryParse(about.QuotaBytesTotal, out quotaBytesTotal) &&
                    Int64.TryParse(about.QuotaBytesUsedAggregate, out quotaBytesUsedAggregate))
                {
                    var freeBytes = quotaBytesTotal - quotaBytesUsedAggregate;
                    if (localFile.Length >= freeBytes)
                    {
                        throw new Exception($"Failed to upload file \"{localFile.Name}\". File length: {localFile.Length}. Free space on Drive: {freeBytes}");
                    }
                }
            }

            // создаём файл
            var newFile = new File
            {
                Title = remoteFilename,
                Description = "Backup file",
                MimeType = BackupFileMimeType,
                Kind = DriveFileKindType,
                OriginalFilename = remoteFilename,
                FileExtension = localFile.Extension,
                Parents = new List<ParentReference>()
                {
                    new ParentReference() { ETag = containerFolder.ETag, Id = containerFolder.Id, Kind=containerFolder.Kind }
                },
            };

            // загружаем файл в отдельный поток
            var mediaSource = new MediaFileSource(localFile.FullName, BackupFileMimeType);
            FilesResource.InsertMediaUpload request;
            using (var localStream = mediaSource.GetDataStream())
            {
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tUploading \"{localFile.FullName}\"...");

                request = driveService.Files.Insert(newFile, localStream, newFile.MimeType);
                // The default chunk is 16 Mb. A positive multiplier replaces it with the library's
                // minimum chunk size times the multiplier. A zero or negative multiplier leaves
                // the default in place.
                request.ChunkSize = 16 * GoogleDriveConfigurationInfo.Mb;
                if (chunkSizeMultiplier.HasValue)
                {
                    if (chunkSizeMultiplier.Value > 0)
                    {
                        request.ChunkSize = FilesResource.InsertMediaUpload.MinimumChunkSize * chunkSizeMultiplier.Value;
                        Destination.Logger.LogInfo($"Uploading with custom chunk size: {request.ChunkSize}");
                    }
                }
                else
                {
                    // Converting the default size back into a multiplier hands the caller a value
                    // it can shrink on a retry.
                    chunkSizeMultiplier = request.ChunkSize / FilesResource.InsertMediaUpload.MinimumChunkSize;
                }

                log.Trace("GdUploadFile. ChunkSize: \"{0}\"; FileSize: \"{1}\"", request.ChunkSize, localFile.Length);

                if (config.TraceLog)
                {
                    // The captured percentage makes a debug line appear only when the whole-number
                    // percentage changes, not on every progress event.
                    int postedPercent = 0;
                    request.ProgressChanged += (p) =>
                    {
                        var posted = (int)((double)p.BytesSent / (double)mediaSource.ContentLength * 100.0d);
                        if (posted != postedPercent)
                        {
                            var message = string.Format("{0} \tPosted {1}% ({2} bytes)", Destination.Name, posted, p.BytesSent);
                            Destination.Logger.LogDebug(message);
                            postedPercent = posted;
                        }
                    };
                }

                request.ProgressChanged += (p) =>
                {
                    // BytesSent is updated from every progress event, whether or not tracing is
                    // on, so the token-expiry hint in DoUploadFile can report how far the upload
                    // got.
                    BytesSent = p.BytesSent;
                    log.Trace("GdUploadFile. BytesSent: \"{0}\"; Status: \"{1}\"", p.BytesSent, p.Status);
                    if (p.Exception != null) log.ErrorException("GdUploadFile. Failed to upload the file chunk", p.Exception);
                };

                // BytesSent is reset after both handlers are attached and just before Upload
                // starts, so a retry does not report the previous attempt's count.
                BytesSent = 0;
                request.Upload();

                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tFile \"{localFile.FullName}\" uploaded");
            }

            return request.ResponseBody;
        }

        
        /// <summary>
        /// Holds the byte count of the current or most recent upload. It is written only by
        /// GdUploadFile's progress handler and its reset.
        /// </summary>
        protected long BytesSent { get; private set; }

        /// <summary>
        /// Удалить файл в google drive
        /// </summary>
        private void GdDeleteFileByPath(File startFolder, string path)
        {
            // Both arguments are required here, unlike GdGetFileByPath, which accepts an empty
            // path and returns null.
            if (startFolder == null) throw new ArgumentNullException("startFolder");
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");

            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tDelete file by path: {path}");

            var file = GdGetFileByPath(startFolder, path);
            if (file != null)
            {
                var driveService = GetDriveService();
                // Only the first file matching the path is deleted, because the lookup returns a
                // single item.
                var requestForDelete = driveService.Files.Delete(file.Id);
                var deleteStatus = requestForDelete.Fetch();
                if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \t{deleteStatus}");
            }
        }

        /// <summary>
        /// Поиск файлов по пути и по критерию
        /// </summary>
        /// <param name="startFolder">Файл: начальная директория</param>
        /// <param name="path">Путь внутри начальной директории</param>
        /// <param name="searchPattern">Критерий поиска.</param>
        /// <returns>Список найденных файлов</returns>
        private IEnumerable<IRemoteFileInfo> GdSearchFiles(File startFolder, string path, string searchPattern)
        {
            // A path with no matching folder gives an empty list, not an error. A null or empty
            // pattern returns every non-folder item in the folder.
            if (startFolder == null) throw new ArgumentNullException("startFolder");

            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tSearch files in \"{(String.IsNullOrEmpty(path) ? "<backup-folder>" : path)}\" with \"{searchPattern}\" pattern");

            var result = new List<IRemoteFileInfo>();

            var folder = GdGetFolderByPath(startFolder, path);
            if (folder == null) return result;
            var driveService = GetDriveService();
            var requestForList = driveService.Files.List();

            requestForList.Q = 
                $"{SearchParamMimeType} != '{FolderMimeType}'" +
                $" and {SearchParamTrashed} = {false.ToString(CultureInfo.InvariantCulture).ToLower()}" +
                $" and '{folder.Id}' in {SearchParamParents}";

            // The loop follows NextPageToken until it is empty, so results from every page are
            // collected before returning.
            do
            {
                var fileList = requestForList.Fetch();                
                // The mask is applied on the client side through IsFitMask, after Drive has
                // returned all files in the folder. Each result keeps the path exactly as the
                // caller passed it.
                result.AddRange(fileList.Items.Where(x => String.IsNullOrEmpty(searchPattern) || IsFitMask(x.Title, searchPattern)).Select(x => new GoogleDriveFileInfo(x) { Path = path, Type = FileType.File }));
                requestForList.PageToken = fileList.NextPageToken;
            }
            while (!String.IsNullOrEmpty(requestForList.PageToken));

            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \t{result.Count} files found");
            return result;
        }

        /// <summary>
        /// Проверить существование и размер файла
        /// </summary>
        /// <param name="startFolder">Файл: начальная директория</param>
        /// <param name="path">Путь внутри начальной директории</param>
        /// <param name="localFile">Локальный файл</param>
        /// <param name="message">[out] Возвращаемоесообщение, если результат отрицательный</param>
        /// <returns>Успешный результат?</returns>
        private bool GdVerifyFileByPath(File startFolder, string path, FileInfo localFile, out string message)
        {
            if (startFolder == null) throw new ArgumentNullException("startFolder");
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            if (localFile == null) throw new ArgumentNullException("localFile");

            File remoteFile = null;

            // A just-uploaded file may not appear in queries immediately, so the lookup is tried
            // up to 8 times with a 250 ms pause after each miss. A file that never appears costs
            // about 2 seconds before a not-found message is returned.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                remoteFile = GdGetFileByPath(startFolder, path);
                if (remoteFile != null) break;
                System.Threading.Thread.Sleep(250);
            }

            if (remoteFile == null)
            {
                message = String.Format(LocalStrings.ErrorMessageFileNotFound0, path);
                return false;
            }

            long fileSize;
            // Drive reports FileSize as a string, so it is parsed before being compared with the
            // local length in bytes.
            if (Int64.TryParse(remoteFile.FileSize, out fileSize))
            {
                if (fileSize == localFile.Length)
                {
                    message = String.Empty;
                    return true;
                }

                message = String.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, path, localFile.Name);
                return false;
            }

            message = $"Cannot parse to long type {remoteFile.FileSize}";
            return true;
        }

        /// <summary>
        /// An active connection's shared service is reused. Otherwise the connection is asked to
        /// create a new service, and a null result becomes an InitializationError.
        /// </summary>
        private DriveService GetDriveService()
        {
            var connection = GetGoogleDriveConnection();
            var driveService = connection.IsActive ? connection.DriveService : connection.CreateDriveService();
            if (driveService == null)
                throw new DestinationException(MessageCodes.InitializationError, "Cannot create Google Drive serivce provider");

            return driveService;
        }

        #endregion

        #region Таблачные поля

        /// <summary>
        /// Serves as the start folder for every Do* override. OnConnected sets it, and
        /// OnDisconnected and OnInitializeAuthorization clear it.
        /// </summary>
        internal File BackupFolder { get; private set; }

        #endregion


        #region Кэширование

        /// <summary>
        /// Кэш информации о файлах
        /// </summary>
        protected Dictionary<string, File> FileCache
        {
            // Creates the dictionary on first access, so callers never see a null cache.
            get { return _fileCache ?? (_fileCache = new Dictionary<string, File>()); }
            set { _fileCache = value; }
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// On the first run no folder id has been saved yet, so the configured path is found or
        /// created under the Drive root and both the path and the id are saved. On later runs the
        /// saved id is reused only if the configured path is unchanged and GdGetFolderById still
        /// returns a live folder; otherwise the folder is resolved by path again and the saved
        /// values are replaced.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tPrepare files provider");

            try
            {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                var backupFolderId = configurationInfo.LoadExternalCommonData(ExtParamBackupFolderId, String.Empty);
                if (String.IsNullOrEmpty(backupFolderId))
                {
                    // первый вход. Сохранить идентификатор корневой папки
                    if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tRoot id is empty. Get and save it");

                    // RootFolder is fetched lazily through About, so the first connect makes two
                    // extra requests before the path walk starts.
                    var folder = GdCreateFolderByPath(RootFolder, config.Path);

                    configurationInfo.SaveExternalCommonData(ExtParamBackupFolderPath, config.Path);
                    configurationInfo.SaveExternalCommonData(ExtParamBackupFolderId, folder.Id);
                    BackupFolder = folder;
                }
                else
                {
                    // загружаем корневую папку
                    var previousPath = configurationInfo.LoadExternalCommonData(ExtParamBackupFolderPath, String.Empty);
                    var folder = previousPath == config.Path
                        ? GdGetFolderById(backupFolderId) //path not changed
                        : null;

                    if (folder == null)
                    {
                        if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tBackup folder updated. Get and save it");

                        folder = GdCreateFolderByPath(RootFolder, config.Path);
                        configurationInfo.SaveExternalCommonData(ExtParamBackupFolderPath, config.Path);
                        configurationInfo.SaveExternalCommonData(ExtParamBackupFolderId, folder.Id);
                    }

                    BackupFolder = folder;
                }
            }
            catch (Exception exc)
            {
                throw new DestinationException(MessageCodes.InitializationError, LocalStrings.GoogleDriveDestinationException, exc);
            }
        }

        /// <summary>
        /// Only the backup folder is cleared here; the path cache and the account data survive a
        /// disconnect.
        /// </summary>
        private void OnDisconnected(object sender, EventArgs e)
        {
            BackupFolder = null;
        }

        private void OnInitializeAuthorization(object sender, EventArgs e)
        {
            var config = GetConfiguration();
            if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tAuthorization is updated. Reset files provider");

            // Account data, the root folder, the backup folder and every cached path belong to the
            // previous authorization. All of them are dropped so the next access fetches them
            // again with the new credentials.
            About = null;
            RootFolder = null;
            BackupFolder = null;

            FileCache.Clear();
        }

        #endregion

        #region Данные Google Drive

        /// <summary>
        /// Информация об аккаунте
        /// </summary>
        protected About About
        {
            // Fetched once on first access and kept until OnInitializeAuthorization sets it back
            // to null.
            get
            {
                if (_about == null)
                {
                    var config = GetConfiguration();
                    if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tGet data about the destination");

                    var driveService = GetDriveService();
                    var requestForGet = driveService.About.Get();
                    _about = requestForGet.Fetch();
                }
                return _about;
            }
            private set { _about = value; }
        }

        /// <summary>
        /// Корневая директория, в которой находятся папки с бэкапами
        /// </summary>
        protected File RootFolder
        {
            // Depends on About for the root folder id, so a cold read makes up to two requests.
            get
            {
                if (_rootFolder == null)
                {
                    var about = About;

                    var config = GetConfiguration();
                    if (config.TraceLog) Destination.Logger.LogDebug($"{Destination.Name} \tGet root folder");

                    var driveService = GetDriveService();
                    var requestForGet = driveService.Files.Get(about.RootFolderId);
                    _rootFolder = requestForGet.Fetch();
                }
                return _rootFolder;
            }
            private set { _rootFolder = value; }
        }

        #endregion

        #region Вспомогательные методы

        private GoogleDriveDestinationConfiguration GetConfiguration()
        {
            return Destination.Configuration as GoogleDriveDestinationConfiguration;
        }

        /// <summary>
        /// Backslashes are escaped before single quotes. If the order were reversed, the backslash
        /// added for a quote would itself be doubled. For example, O'Brien becomes O\'Brien.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion

        #region Локальные вспомогательные структуры

        private static Logger Logger
        {
            // NLog's GetCurrentClassLogger is called on every access and returns the logger named
            // after this class.
            get { return LogManager.GetCurrentClassLogger(); }
        }

        #endregion
    }
}
