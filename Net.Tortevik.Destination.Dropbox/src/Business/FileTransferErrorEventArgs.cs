using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Предоставляет информацию для события FileTransferError.
    /// </summary>
    public class FileTransferErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Создаёт аргументы.
        /// </summary>
        /// <param name="position">Смещение в файле с начала, в байтах.</param>
        /// <param name="size">Общий размер пересыламого файла, в байтах.</param>
        /// <param name="error">Система ошибки.</param>
        public FileTransferErrorEventArgs(long position, long size, Exception error)
        {
            // Position and Size are fixed when the event is raised; only Action may be changed by
            // the handler.
            Position = position;
            Size = size;
            Error = error;
        }

        /// <summary>
        /// Возвращает смещение в файле с начала, в байтах.
        /// </summary>
        public long Position { get; private set; }

        /// <summary>
        /// Возвращает общий размер пересыламого файла, в байтах.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Возвращает или задаёт действие, которое нужно выполнить при возникновении ошибки.
        /// </summary>
        public ErrorAction Action { get; set; }

        /// <summary>
        /// Возвращает или задаёт систему ошибки.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
