/*
 * Uploads a local file to Dropbox in pieces and returns the metadata of the resulting remote file.
 * Request reads up to ChunkSize bytes at a time and PUTs each piece to chunked_upload, passing the
 * byte offset and, after the first piece, the upload id the server returned. After each piece it
 * moves the local read position to the offset the server reports, then commits the whole upload to
 * RemotePath with commit_chunked_upload. Read, send and commit failures go through
 * FileTransferError, whose handler picks retry, abort or rethrow. The base-class steps throw
 * NotSupportedException because Request does all of the work itself.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using NLog;
using Net.Tortevik.Destination.Core;
using RestSharp;
using LocalStrings = Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет запрос на выгрузку файла.
    /// </summary>
    public class FileUploadRequest : DropboxRequest<DropboxFileInfo>
    {
        #region Constants and fields

        /// <summary>
        /// Размер фрагмента, сообщаемого серверу, по умолчанию.
        /// </summary>
        public const int DefaultChunkSize = 4 * 1024 * 1024;

        #endregion


        #region Instance constructors

        /// <summary>
        /// Создаёт запрос без указания параметров.
        /// </summary>
        public FileUploadRequest()
        {
            // ChunkSize is also the length of the read buffer, so it caps the bytes sent per PUT;
            // 4 MB by default.
            ChunkSize = DefaultChunkSize;
        }

        /// <summary>
        /// Создаёт запрос с указаннными параметрами.
        /// </summary>
        /// <param name="localPath">Путь локального файла для выгрузки.</param>
        /// <param name="remotePath">Путь удалённого файла.</param>
        public FileUploadRequest(string localPath, string remotePath) : this()
        {
            LocalPath = localPath;
            RemotePath = remotePath;
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает или задаёт путь локального файла для выгрузки.
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Возвращает или задаёт путь удалённого файла.
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Возвращает или задаёт размер фрагмента, сообщаемого серверу.
        /// </summary>
        public int ChunkSize { get; set; }

        /// <summary>
        /// Возвращает или задаёт кодировку, устанавливаемую в качестве поля locale в метаданных.
        /// </summary>
        public string Locale { get; set; }

        #endregion


        #region Events

        /// <summary>
        /// Событие, сигнализирующее о ходе пересылки файла.
        /// </summary>
        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;

        /// <summary>
        /// Формирует событие FileTransferProgress.
        /// </summary>
        /// <param name="position">Смещение в файле с начала, в байтах.</param>
        /// <param name="size">Общий размер пересыламого файла, в байтах.</param>
        protected void RaiseFileTransferProgress(long position, long size)
        {
            // With no subscribers nothing is raised, so progress reporting costs nothing when
            // unused.
            FileTransferProgress?.Invoke(this, new FileTransferProgressEventArgs(position, size));
        }

        /// <summary>
        /// Событие, сигнализирующее об ошибке операции.
        /// </summary>
        public event EventHandler<FileTransferErrorEventArgs> FileTransferError;

        /// <summary>
        /// Формирует событие FileTransferError.
        /// </summary>
        /// <param name="position">Смещение в файле с начала, в байтах.</param>
        /// <param name="size">Общий размер пересыламого файла, в байтах.</param>
        /// <param name="error">Система ошибки.</param>
        protected ErrorAction RaiseFileTransferError(long position, long size, Exception error)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            var tmp = FileTransferError;
            if (tmp != null)
            {
                var args = new FileTransferErrorEventArgs(position, size, error);
                tmp(this, args);
                // Every subscriber receives the same args object, so the Action set by the last
                // handler to run is the one returned.
                return args.Action;
            }
            else
            {
                // With no handler the result is Error, and every caller rethrows on anything other
                // than Abort or Retry.
                return ErrorAction.Error;
            }
        }

        #endregion


        #region Instance methods

        /// <summary>
        /// Получает ответ сервиса.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        public override DropboxResponse<DropboxFileInfo> Request(DropboxClient client)
        {
            // The Length of this FileInfo is both the loop bound and the total size passed to
            // every progress and error event.
            var fileInfo = new FileInfo(LocalPath);
            Log.Debug("Request: Executing request. Client: \"{0}\"; LocalPath: \"{1}\", FileSize: \"{2}\"; RemotePath: \"{3}\", ChunkSize: \"{4}\"",
                client,
                fileInfo.FullName,
                fileInfo.Length,
                RemotePath,
                ChunkSize);

            var contentClient = client.ContentClient;
            // An empty id means no piece has been accepted yet, so the first PUT omits upload_id
            // and the server assigns one.
            var uploadId = string.Empty;

            using (var readFile = fileInfo.OpenRead())
            {
                var n = 0L;
                // A single buffer is reused for every read; it is sent as is only when a read
                // fills it completely.
                var buffer = new byte[ChunkSize];

                // A 0 of total event is raised before any bytes are read, so listeners get an
                // initial position even if the first read fails.
                RaiseFileTransferProgress(0, fileInfo.Length);
                // n follows the server's confirmed offset, not the local bytes read, so the loop
                // ends once the server has accepted Length bytes.
                while (n < fileInfo.Length)
                {
                    int count;
                    // A Retry answer repeats the read at the current stream position; Abort
                    // returns a response with null data and no commit.
                    while (true)
                    {
                        try
                        {
                            count = readFile.Read(buffer, 0, buffer.Length);
                            break;
                        }
                        catch (Exception ex)
                        {
                            var action = RaiseFileTransferError(n, fileInfo.Length, ex);
                            if (action == ErrorAction.Abort)
                            {
                                return new DropboxResponse<DropboxFileInfo>(null);
                            }
                            else if (action != ErrorAction.Retry)
                            {
                                throw;
                            }
                        }
                    }
                    // A zero-byte read means end of file, which ends the loop even if the server's
                    // offset is still below Length.
                    if (count == 0) break;

                    // A short read is copied into an exact-size array so that the body carries
                    // only count bytes. For example, a 10 MB file with 4 MB chunks ends with a 2
                    // MB copy.
                    var chunk = count < buffer.Length ? CreateArray(buffer, 0, count) : buffer;
                    while (true)
                    {
                        Log.Trace("Request: Uploading a file part. File: \"{0}\"; Offset: \"{1}\"; Length: \"{2}\"", fileInfo.FullName, n, chunk.Length);

                        // Both branches differ only in upload_id. The timeout is 1,200,000 ms,
                        // which is twenty minutes per piece.
                        var req = string.IsNullOrEmpty(uploadId) ?
                            new RestRequest("{version}/chunked_upload", Method.PUT)
                            {
                                RequestFormat = DataFormat.Json,
                                Timeout = 1200*1000
                            }
                            :
                            new RestRequest("{version}/chunked_upload", Method.PUT)
                            {
                                RequestFormat = DataFormat.Json,
                                Timeout = 1200 * 1000
                            }
                            .AddParameter("upload_id", uploadId, ParameterType.QueryString);
                        // offset tells the server where this piece belongs: 0 for the first piece,
                        // then the last offset the server confirmed.
                        req
                            .AddParameter(ServiceConnection.CreateApiVersionParameter())
                            .AddParameter("offset", n, ParameterType.QueryString)
                            .AddParameter("application/octet-stream", chunk, ParameterType.RequestBody);

                        try
                        {
                            var hres = contentClient.Execute<ChunkUploadInfo>(req);
                            // Exceptions thrown here for a bad status or missing data land in the
                            // catch below, so they also pass through the error event and can be
                            // retried.
                            if (hres.StatusCode != HttpStatusCode.OK)
                            {
                                Log.Error("Request. Unexpected status code (1). StatusCode: \"{0}\"; Content: \"{1}\"; ErrorMessage: \"{2}\"", hres.StatusCode, hres.Content, hres.ErrorMessage);
                                throw new InvalidOperationException
                                (
                                    string.Format
                                    (
                                        LocalStrings.FileUploadErrorMessage,
                                        fileInfo.FullName,
                                        hres.StatusCode,
                                        hres.ErrorMessage
                                    )
                                );
                            }
                            else if (hres.Data == null)
                            {
                                throw new InvalidOperationException
                                (
                                    string.Format
                                    (
                                        LocalStrings.FileUploadEmptyDataMessage,
                                        fileInfo.FullName,
                                        "response"
                                    )
                                );
                            }
                            else
                            {
                                // The server's offset is the real position. If it differs from n +
                                // count, the local file seeks there. For example, n = 0, count = 4
                                // MB and a reported 3 MB means the next read starts at 3 MB, so
                                // the last 1 MB is sent again.
                                if (n + count != hres.Data.Offset)
                                {
                                    Log.Trace("Request: Current file offset: \"{0}\"; Remote offset: \"{1}\". Seek: \"{2}\"", n + count, hres.Data.Offset, hres.Data.Offset);
                                    readFile.Seek(hres.Data.Offset, SeekOrigin.Begin);
                                }
                                // Taking the upload id from every response means a retry of the
                                // next piece uses the newest id.
                                n = hres.Data.Offset;
                                uploadId = hres.Data.UploadId;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Trace("Request: Failed to upload a file chunk", e);
                            // From Api1ClosedAt onward, any failure of a piece becomes a
                            // DestinationException with code 512 instead of being offered to the
                            // error handler.
                            if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                            {
                                throw new DestinationException(512, LocalStrings.DropboxApi1ClosedErrorMessage, e, false);
                            }

                            // The position passed on is the last offset the server confirmed. A
                            // Retry rebuilds and resends the same chunk.
                            var action = RaiseFileTransferError(n, fileInfo.Length, e);
                            if (action == ErrorAction.Abort)
                            {
                                return new DropboxResponse<DropboxFileInfo>(null);
                            }
                            else if (action != ErrorAction.Retry)
                            {
                                throw;
                            }
                        }
                    }

                    // Reported after each accepted piece with the server's offset, which can be
                    // lower than the bytes read so far.
                    RaiseFileTransferProgress(n, fileInfo.Length);
                }
            }

            // The upload id stays empty only when no piece was accepted, such as for a zero-length
            // file, which falls through to the exception at the end.
            if (!string.IsNullOrEmpty(uploadId))
            {
                // tryCnt limits the commit to five attempts, whatever the error handler answers.
                var tryCnt = 0;
                while (true)
                {
                    var reqCmt = new RestRequest("{version}/commit_chunked_upload/{root}/{path}", Method.POST);
                    reqCmt
                        .AddParameter(ServiceConnection.CreateApiVersionParameter())
                        .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                        .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                        .AddParameter("upload_id", uploadId);
                    var ireqLocale = Locale;
                    if (!string.IsNullOrEmpty(ireqLocale))
                        reqCmt.AddParameter("locale", ireqLocale);

                    try
                    {
                        Log.Trace("Request: Commiting the upload. UploadId: \"{0}\"", uploadId);
                        var hres = contentClient.Execute<DropboxFileInfo>(reqCmt);
                        // The body is processed before the status is checked, but the result is
                        // used only when the status is OK.
                        var remoteFileInfo = ResponseData.ProcessResponse(hres);
                        if (hres.StatusCode != HttpStatusCode.OK)
                        {
                            Log.Error("Request. Unexpected status code (1). StatusCode: \"{0}\"; Content: \"{1}\"; ErrorMessage: \"{2}\"", hres.StatusCode, hres.Content, hres.ErrorMessage);
                            throw new InvalidOperationException
                            (
                                string.Format
                                (
                                    LocalStrings.FileUploadErrorMessage,
                                    fileInfo.FullName,
                                    hres.StatusCode,
                                    hres.ErrorMessage
                                )
                            );
                        }

                        var result = new DropboxResponse<DropboxFileInfo>(remoteFileInfo);
                        Log.Trace("Request: File uploaded. Path: \"{0}\"", remoteFileInfo == null ? "null" : remoteFileInfo.Path);
                        return result;
                    }
                    catch (Exception e)
                    {
                        // Like the piece upload, a non-OK status thrown above is handled here
                        // together with transport errors.
                        Log.Trace("Request. Error.", e);
                        if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                        {
                            throw new DestinationException(512, LocalStrings.DropboxApi1ClosedErrorMessage, e, false);
                        }

                        // The counter rises before the check. The first four failures reach the
                        // error handler, and the fifth rethrows without raising the event.
                        ++tryCnt;
                        if (tryCnt >= 5)
                        {
                            throw;
                        }

                        // The whole file has been sent by now, so both position and size are the
                        // file length.
                        var action = RaiseFileTransferError(fileInfo.Length, fileInfo.Length, e);
                        if (action == ErrorAction.Abort)
                        {
                            return new DropboxResponse<DropboxFileInfo>(null);
                        }
                        else if (action != ErrorAction.Retry)
                        {
                            throw;
                        }
                    }
                }
            }

            // Reached only when no upload id was obtained, so there is nothing to commit.
            throw new InvalidOperationException
            (
                string.Format
                (
                    LocalStrings.FileUploadEmptyIdMessage,
                    fileInfo.FullName,
                    ServiceConnection.UploadIdParamName
                )
            );
        }

        /// <summary>
        /// Создаёт запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        protected override RestRequest CreateRequest(DropboxClient client)
        {
            // Request(DropboxClient) builds and sends its own requests, so this step of the base
            // pipeline is not supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        /// <param name="request">Запрос.</param>
        protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Создаёт ответ на основании ответа сервиса.
        /// </summary>
        /// <param name="response">Ответ, полученный от сервиса.</param>
        protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Проверяет успешность результата выполнения запроса.
        /// </summary>
        /// <param name="response">Ответ сервера.</param>
        /// <param name="error">Формируемое исключение.</param>
        /// <returns>Логическое значение, указывающее, можно ли продолжить обработку.</returns>
        protected override bool CheckResponse(IRestResponse<DropboxFileInfo> response, out Exception error)
        {
            throw new NotSupportedException();
        }

        #region Service members

        /// <summary>
        /// Возвращает массив, созданный из элементов диапазона указанного массива.
        /// </summary>
        /// <param name="source">Массив-источник.</param>
        /// <param name="index">Начальный индекс.</param>
        /// <param name="length">Длина.</param>
        private static T[] CreateArray<T>(T[] source, int index, int length)
        {
            // Copies length elements starting at index into a new array; for example, source with
            // index 0 and length 3 gives the first three items.
            var result = new T[length];
            Array.Copy(source, index, result, 0, length);
            return result;
        }

        #endregion

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает логгер.
        /// </summary>
        private static Logger Log
        {
            get
            {
                // NLog looks up the logger named after this class on each access.
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
