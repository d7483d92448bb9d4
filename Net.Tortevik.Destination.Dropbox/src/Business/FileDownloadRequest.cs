using System;
using System.IO;
using System.Net;
using System.Threading;
using NLog;
using RestSharp;
using Net.Tortevik.Destination.Dropbox.Business.Resources;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет запрос на загрузку файла.
    /// </summary>
    public class FileDownloadRequest : DropboxRequest<string>
    {
        #region Constants and fields

        /// <summary>
        /// Размер временного буфера (чтение/запись) по умолчанию.
        /// </summary>
        public const int DefaultBufferLength = 1024 * 1024;  // 1 MB

        #endregion


        #region Instance constructors

        /// <summary>
        /// Создаёт запрос без указания параметров.
        /// </summary>
        public FileDownloadRequest()
        {
            // The default is set here so the two-argument constructor, which chains to this one,
            // also gets a 1 MB buffer.
            BufferLength = DefaultBufferLength;
        }

        /// <summary>
        /// Создаёт запрос на загрузку файла.
        /// </summary>
        /// <param name="remotePath">Путь удалённого файла.</param>
        /// <param name="localPath">Путь локального файла.</param>
        public FileDownloadRequest(string remotePath, string localPath) : this()
        {
            RemotePath = remotePath;
            LocalPath = localPath;
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает или задаёт путь удалённого файла.
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Возвращает или задаёт путь локального файла.
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Возвращает или задаёт необязательное значение, возвращённое одним из методов API и отражающее изменения файла.
        /// </summary>
        public string Rev { get; set; }

        /// <summary>
        /// Возвращает или задаёт интервал (в миллисекундах), через который будут скачиваться части файла. По умолчанию, 0 - отсутствие задержки.
        /// </summary>
        public int FileDownloadInterval { get; set; }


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
            // The delegate is copied to a local first so a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            var tmp = FileTransferProgress;
            if (tmp != null)
            {
                tmp(this, new FileTransferProgressEventArgs(position, size));
            }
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
            // Copied to a local for the same reason as the progress event: the null check and the
            // call must see the same delegate.
            var tmp = FileTransferError;
            if (tmp != null)
            {
                var args = new FileTransferErrorEventArgs(position, size, error);
                tmp(this, args);
                // The handler picks the outcome by setting Action; if it leaves it unset, the
                // enum's default value is returned.
                return args.Action;
            }
            else
            {
                // With no subscriber, every error is reported as Error, so the caller rethrows it
                // instead of retrying or aborting.
                return ErrorAction.Error;
            }
        }

        /// <summary>
        /// Возвращает или задаёт длину буфера, используемого для чтения/записи. По умолчанию, 1 MB.
        /// </summary>
        public int BufferLength { get; set; }

        #endregion


        #region Instance methods

        /// <summary>
        /// Потоково обрабатывает ответ сервиса.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        public override DropboxResponse<string> Request(DropboxClient client)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\"; RemotePath: \"{1}\", LocalPath: \"{2}\"",
                client,
                RemotePath,
                LocalPath
                );

            // Metadata is fetched first only to learn the remote size, which is passed to progress
            // and error events as the total; this costs one extra round trip per download.
            var infoResponse = new FileInfoRequest(RemotePath).Request(client);
            // A null result here covers a file the service reports as missing, because the
            // metadata request accepts NotFound as a success and leaves Data empty.
            if (infoResponse.Data == null)
                throw new InvalidOperationException(
                    string.Format(
                        LocalStrings.FileDownloadedIsNullErrorMessage,
                        RemotePath
                        )
                    );
            var remoteFileLength = infoResponse.Data.Bytes;


            var iclient = client.ContentClient;
            var irequest = new RestRequest("{version}/files/{root}/{path}", Method.GET);

            irequest
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                ;
            // Without a rev the service returns the current revision of the file; with one, that
            // specific revision.
            var irev = Rev;
            if (!string.IsNullOrEmpty(irev))
                irequest.AddParameter("rev", irev);

            // Set from inside the response writer when a handler chooses Abort; it is read after
            // Execute returns to decide whether LocalPath or null is the result.
            Exception error = null;
            // RestSharp calls this writer with the raw response stream, so the body goes straight
            // to disk in BufferLength pieces instead of being held in memory.
            irequest.AdvancedResponseWriter = (stream, httpResponse) =>
                {
                    if (httpResponse.StatusCode != HttpStatusCode.OK) return;
                    using (var reader = new BinaryReader(stream))
                    {
                        var buffer = new byte[BufferLength];
                        // File.Create truncates an existing local file, so an aborted download
                        // leaves a partial file behind.
                        using (var writer = File.Create(LocalPath))
                        {
                            long n = 0;
                            // Starts at 1 only so the outer loop runs at least once; a read of 0
                            // bytes marks the end of the stream and stops it.
                            int count = 1;
                            while (count > 0)
                            {
                                // A read is repeated only while the handler answers Retry; Abort
                                // leaves the writer, and any other answer rethrows the exception.
                                while (true)
                                {
                                    try
                                    {
                                        count = reader.Read(buffer, 0, buffer.Length);
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        var action = RaiseFileTransferError(n, remoteFileLength, ex);
                                        if (action == ErrorAction.Abort)
                                        {
                                            error = ex;
                                            // Returning leaves the using blocks, which closes both
                                            // streams; Execute then continues with whatever status
                                            // the server sent.
                                            return;
                                        }
                                        else if (action != ErrorAction.Retry)
                                        {
                                            throw;
                                        }
                                    }
                                }

                                if (count > 0)
                                {
                                    // A write is retried with the same buffer and count, so a
                                    // Retry answer writes the same bytes again at the current file
                                    // position.
                                    while (true)
                                    {
                                        try
                                        {
                                            writer.Write(buffer, 0, count);
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            var action = RaiseFileTransferError(n, remoteFileLength, ex);
                                            if (action == ErrorAction.Abort)
                                            {
                                                error = ex;
                                                return;
                                            }
                                            else if (action != ErrorAction.Retry)
                                            {
                                                throw;
                                            }
                                        }
                                    }

                                    // n counts only bytes actually written, so the error events
                                    // always report how much of the file is already on disk.
                                    n += count;
                                    RaiseFileTransferProgress(n, remoteFileLength);

                                    // A positive interval throttles the download by pausing after
                                    // each chunk; for example 100 ms per 1 MB chunk caps the rate
                                    // near 10 MB/s.
                                    if (FileDownloadInterval > 0)
                                    {
                                        Thread.Sleep(FileDownloadInterval);
                                    }
                                }
                            }
                        }
                    }
                };

            var iresponse = iclient.Execute(irequest);
            // The writer leaves the local file alone unless the status is OK; a failed status is
            // reported here.
            if (iresponse.StatusCode != HttpStatusCode.OK)
            {
                var errorMessage = string.Format
                (
                    LocalStrings.FileDownloadErrorMessage,
                    iresponse.StatusCode,
                    RemotePath,
                    string.IsNullOrEmpty(iresponse.ErrorMessage) ? LocalStrings.EmptyMessageText : iresponse.ErrorMessage
                );
                throw new InvalidOperationException(errorMessage);
            }

            // An aborted transfer still returns a response object, with null data, instead of
            // throwing.
            return new DropboxResponse<string>(error == null ? LocalPath : null);
        }

        /// <summary>
        /// Создаёт запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        protected override RestRequest CreateRequest(DropboxClient client)
        {
            // This request does all its work in the public Request override, so the template steps
            // of the base class are never used.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        /// <param name="request">Запрос.</param>
        protected override IRestResponse<string> Request(DropboxClient client, RestRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Создаёт ответ на основании ответа сервиса.
        /// </summary>
        /// <param name="response">Ответ, полученный от сервиса.</param>
        protected override DropboxResponse<string> CreateResponse(IRestResponse<string> response)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Проверяет успешность результата выполнения запроса.
        /// </summary>
        /// <param name="response">Ответ сервера.</param>
        /// <param name="error">Формируемое исключение.</param>
        /// <returns>Логическое значение, указывающее, можно ли продолжить обработку.</returns>
        protected override bool CheckResponse(IRestResponse<string> response, out Exception error)
        {
            throw new NotSupportedException();
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает логгер.
        /// </summary>
        private static Logger Log
        {
            get
            {
                // The logger is fetched on every access rather than cached in a field.
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
