using System;
using System.IO;
using System.Linq;
using NLog;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Представляет сервис работы с файлами.
    /// </summary>
    internal static class FileTools
    {
        #region Constants and fields

        /// <summary>
        /// Символы, отделяющие путь файловой системы.
        /// </summary>
        public static readonly char[] PathDelimiters = new[] { '/', '\\' };

        #endregion


        #region Static methods

        #region Methods to operate the File system

        /// <summary>
        /// Извлекает имя файла или папки из указанного пути.
        /// </summary>
        /// <param name="fullName">Путь к файлу или папке.</param>
        public static string ExtractFileName(string fullName)
        {
            // Empty entries are dropped, so a trailing slash is ignored: "a/b/" gives "b". A path
            // made only of delimiters gives null, and null or "" is returned as is.
            return string.IsNullOrEmpty(fullName) ? fullName : fullName.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        #endregion

        #endregion
    }
}
