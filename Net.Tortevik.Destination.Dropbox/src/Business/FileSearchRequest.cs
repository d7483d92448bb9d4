using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using NLog;
using RestSharp;
using LocalStrings = Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет запрос поиска файлов.
    /// </summary>
    public class FileSearchRequest : DropboxRequest<List<DropboxFileInfo>>
    {
        #region Instance constructors

        /// <summary>
        /// Создаёт запрос без указания параметров.
        /// </summary>
        public FileSearchRequest()
        {
        }

        /// <summary>
        /// Создаёт запрос с указанием параметров.
        /// </summary>
        /// <param name="remotePath">Путь папки, в которой выполняется поиск.</param>
        /// <param name="query">Поисковый запрос для поиска.</param>
        public FileSearchRequest(string remotePath, string query) : this()
        {
            RemotePath = remotePath;
            Query = query;
        }

        #endregion


        #region Instance properties

        /// <summary>
        /// Возвращает или задаёт путь до файла.
        /// </summary>
        public string RemotePath { get; set; }

        /// <summary>
        /// Возвращает или задаёт поисковый запрос для поиска.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Возвращает или задаёт максимальное количество возвращаемых записей в результатах поиска.
        /// </summary>
        public uint? FileLimit { get; set; }

        /// <summary>
        /// Возвращает или задаёт логическое значение, указывающее, нужно ли включать удалённые файлы в результаты поиска.
        /// </summary>
        public bool IncludeDeleted { get; set; }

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
            // The limit is formatted with the invariant culture so the log line reads the same on
            // every machine.
            Log.Debug("{0}. Client: \"{1}\"; RemotePath: \"{2}\", Query: \"{3}\", FileLimit: \"{4}\"",
                "CreateRequest",
                client,
                RemotePath,
                Query,
                FileLimit == null ? "null" : FileLimit.Value.ToString(CultureInfo.InvariantCulture)
                );

            // No method is given, so RestSharp sends this as GET and the query values go into the
            // query string.
            var iresult = new RestRequest("{version}/search/{root}/{path}");
            iresult
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                .AddParameter("query", Query)
                .AddParameter("include_deleted", IncludeDeleted);
            var ifileLimit = FileLimit;
            // file_limit is sent only when set; without it the server applies its own limit.
            if (ifileLimit != null) iresult.AddParameter("file_limit", ifileLimit.Value);
            var ilocale = Locale;
            if (!string.IsNullOrEmpty(ilocale)) iresult.AddParameter("locale", ilocale);

            return iresult;
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="client">Клиент Dropbox.</param>
        /// <param name="request">Запрос.</param>
        protected override IRestResponse<List<DropboxFileInfo>> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("{0}. Client: \"{1}\"; Request: \"{2}\"; RemotePath: \"{3}\"; Query: \"{4}\"; FileLimit: \"{5}\"",
                "Request",
                client,
                request,
                RemotePath,
                Query,
                FileLimit);

            var result = client.Client.Execute<List<DropboxFileInfo>>(request);
            // Data is null both for an empty body and for a reply that could not be parsed as a
            // list, so null here does not always mean no matches.
            if (result.Data == null)
                Log.Trace("{0}. Received null data", "Request");
            else
                Log.Trace("{0}. Received \"{1}\" items", "Request", result.Data.Count);
            return result;
        }

        /// <summary>
        /// Создаёт ответ на основании ответа сервиса.
        /// </summary>
        /// <param name="response">Ответ, полученный от сервиса.</param>
        protected override DropboxResponse<List<DropboxFileInfo>> CreateResponse(IRestResponse<List<DropboxFileInfo>> response)
        {
            // Data is returned as it is, so a successful search can still give null instead of an
            // empty list.
            return new DropboxResponse<List<DropboxFileInfo>>(response.Data);
        }

        /// <summary>
        /// Проверяет успешность результата выполнения запроса.
        /// </summary>
        /// <param name="response">Ответ сервера.</param>
        /// <param name="error">Формируемое исключение.</param>
        /// <returns>Логическое значение, указывающее, можно ли продолжить обработку.</returns>
        protected override bool CheckResponse(IRestResponse<List<DropboxFileInfo>> response, out Exception error)
        {
            // Unlike the metadata request, NotFound counts as an error here, so searching a
            // missing folder throws.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var serror = string.Format
                (
                    LocalStrings.FileSearchErrorMessage,
                    RemotePath,
                    Query,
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
            // The method reports success exactly when no exception was created.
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
