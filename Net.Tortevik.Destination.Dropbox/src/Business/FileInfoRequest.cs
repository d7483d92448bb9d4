using System;
using System.Net;
using NLog;
using RestSharp;
using LocalStrings = Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет запрос, получающий информацию о файле.
    /// </summary>
    public class FileInfoRequest : DropboxRequest<DropboxFileInfo>
    {
        #region Instance constructors

        /// <summary>
        /// Создаёт запрос без указания параметров.
        /// </summary>
        public FileInfoRequest()
        {
        }

        /// <summary>
        /// Создаёт запрос с указанием параметров.
        /// </summary>
        /// <param name="remotePath">Путь до удалённого файла.</param>
        public FileInfoRequest(string remotePath) : this()
        {
            RemotePath = remotePath;
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает или задаёт путь до файла.
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Возвращает или задаёт кодировку, устанавливаемую в качестве поля locale в метаданных.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Возвращает или задаёт значение rev ранее полученных данных об удалённом файле.
        /// </summary>
        public string Rev { get; set; }

        #endregion


        #region Instance methods

        /// <summary>
        /// Создаёт запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        protected override RestRequest CreateRequest(DropboxClient client)
        {
            Log.Debug("CreateRequest: Creating request. Client: \"{0}\"; RemotePath: \"{1}\"",
                client,
                RemotePath
                );

            // Builds a metadata request for one path; the version and root placeholders are filled
            // from the connection and client settings.
            var iresult = new RestRequest("{version}/metadata/{root}/{path}", Method.GET);
            iresult
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                .AddParameter("list", false);   // Список содержимого директории;
            // Optional values are sent only when set, so an empty string is treated the same as
            // null.
            var ilocale = Locale;
            if (!string.IsNullOrEmpty(ilocale))
                iresult.AddParameter("locale", ilocale);
            var irev = Rev;
            if (!string.IsNullOrEmpty(irev))
                iresult.AddParameter("rev", irev);

            return iresult;
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        /// <param name="request">Запрос.</param>
        protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\", Request: \"{1}\"; RemotePath: \"{2}\"",
                client,
                request,
                RemotePath
            );

            return client.Client.Execute<DropboxFileInfo>(request);
        }

        /// <summary>
        /// Создаёт ответ на основании ответа сервиса.
        /// </summary>
        /// <param name="response">Ответ, полученный от сервиса.</param>
        protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response)
        {
            // ResponseData.ProcessResponse turns the raw reply into the metadata object that is
            // returned.
            return new DropboxResponse<DropboxFileInfo>(ResponseData.ProcessResponse(response));
        }

        /// <summary>
        /// Проверяет успешность результата выполнения запроса.
        /// </summary>
        /// <param name="response">Ответ сервера.</param>
        /// <param name="error">Формируемое исключение.</param>
        /// <returns>Логическое значение, указывающее, можно ли продолжить обработку.</returns>
        protected override bool CheckResponse(IRestResponse<DropboxFileInfo> response, out Exception error)
        {
            // NotFound is accepted as success on purpose, so callers can test whether a file
            // exists by checking for null data instead of catching an exception.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NotFound)
            {
                var serror = string.Format
                (
                    LocalStrings.FileGetMetadataErrorMessage,
                    RemotePath,
                    response.StatusCode,
                    response.StatusDescription,
                    string.IsNullOrEmpty(response.ErrorMessage) ? LocalStrings.EmptyMessageText : response.ErrorMessage
                );
                error = new InvalidOperationException(serror);
            }
            else
            {
                error = null;
            }
            // The return value and error are always consistent: true exactly when error is null.
            return error == null;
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
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
