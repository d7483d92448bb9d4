using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Предоставляет информацию для события FileTransferProgress.
    /// </summary>
    public class FileTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Создаёт аргументы.
        /// </summary>
        /// <param name="position">Смещение в файле с начала, в байтах.</param>
        /// <param name="size">Общий размер пересыламого файла, в байтах.</param>
        public FileTransferProgressEventArgs(long position, long size)
        {
            // For the same transfer Position grows with each event and Size stays the same; the
            // upload's first event has Position 0.
            Position = position;
            Size = size;
        }

        /// <summary>
        /// Возвращает смещение в файле с начала, в байтах.
        /// </summary>
        public long Position { get; private set; }

        /// <summary>
        /// Возвращает общий размер пересыламого файла, в байтах.
        /// </summary>
        public long Size { get; private set; }
    }
}
