using System;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Core;
using RestSharp;
using LocalStrings = Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет запрос, создающий каталог по указанному пути.
    /// </summary>
    public class FolderCreateRequest : DropboxRequest<DropboxFileInfo>
    {
        #region Instance constructors

        /// <summary>
        /// Создаёт запрос без указания параметров.
        /// </summary>
        public FolderCreateRequest()
        {
        }

        /// <summary>
        /// Создаёт запрос с указанием параметров.
        /// </summary>
        /// <param name="remotePath">Путь создаваемого каталога.</param>
        public FolderCreateRequest(string remotePath) : this()
        {
            RemotePath = remotePath;
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает или задаёт путь создаваемого каталога.
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Возвращает или задаёт кодировку, устанавливаемую в качестве поля locale в метаданных.
        /// </summary>
        public string Locale { get; set; }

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

            // create_folder is a POST, so the root and path travel as form values, not as URL
            // segments as in the other requests.
            var iresult = new RestRequest("{version}/fileops/create_folder", Method.POST);
            iresult
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.GetOrPost))
                .AddParameter("path", RemotePath);
            // The locale is sent only when it is not empty.
            var ilocale = Locale;
            if (!string.IsNullOrEmpty(ilocale))
                iresult.AddParameter("locale", ilocale);

            return iresult;
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        /// <param name="request">Запрос.</param>
        protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\", Request: \"{1}\"",
                client,
                request
                );

            // Uses the regular API client, not the content client used for file transfers.
            return client.Client.Execute<DropboxFileInfo>(request);
        }

        /// <summary>
        /// Создаёт ответ на основании ответа сервиса.
        /// </summary>
        /// <param name="response">Ответ, полученный от сервиса.</param>
        protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response)
        {
            // The created folder's metadata is returned as the response data.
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
            // Any status other than OK is an error, including a reply for a folder that already
            // exists.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var serror = string.Format
                (
                    LocalStrings.FolderCreateErrorMessage,
                    response.StatusCode,
                    RemotePath,
                    string.IsNullOrEmpty(response.ErrorMessage) ? LocalStrings.EmptyMessageText : response.ErrorMessage
                );
                error = new InvalidOperationException(serror);
            }
            else
            {
                error = null;
            }
            // True exactly when no exception was created, so callers can test either value.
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
