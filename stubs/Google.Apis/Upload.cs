// Stand-in for the old Google API client core: the resumable media upload, sent in chunks of ChunkSize.
using System;
using System.IO;
using System.Net;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace Google.Apis.Upload
{
    public enum UploadStatus
    {
        NotStarted,
        Starting,
        Uploading,
        Completed,
        Failed
    }

    public interface IUploadProgress
    {
        UploadStatus Status { get; }

        long BytesSent { get; }

        Exception Exception { get; }
    }

    /// <summary>
    /// Starts a resumable session with the metadata, then PUTs the stream in chunks; Upload throws when it fails.
    /// </summary>
    public abstract class ResumableUpload<TRequest, TResponse>
    {
        public const int MinimumChunkSize = 256 * 1024;

        private readonly BaseClientService _service;
        private readonly string _uri;
        private readonly TRequest _body;
        private readonly Stream _contentStream;
        private readonly string _contentType;

        protected ResumableUpload(BaseClientService service, string uri, TRequest body, Stream contentStream, string contentType)
        {
            _service = service;
            _uri = uri;
            _body = body;
            _contentStream = contentStream;
            _contentType = contentType;
            ChunkSize = 10 * 1024 * 1024;
        }

        /// <summary>
        /// Any value is accepted here; the library's setter throws ArgumentOutOfRangeException when
        /// the value is below MinimumChunkSize.
        /// </summary>
        public int ChunkSize { get; set; }

        public TResponse ResponseBody { get; private set; }

        public event Action<IUploadProgress> ProgressChanged;

        public void Upload()
        {
            long sent = 0;
            try
            {
                long length = _contentStream.Length;
                var start = Http.Create("POST", _uri + "?uploadType=resumable", _service);
                start.Headers["X-Upload-Content-Type"] = _contentType;
                start.Headers["X-Upload-Content-Length"] = length.ToString();
                var metadata = Http.ToJson(_body);
                string location;
                using (var response = Http.Send(start, "application/json; charset=UTF-8", metadata, metadata.Length))
                {
                    location = response.Headers[HttpResponseHeader.Location];
                }
                var buffer = new byte[ChunkSize];
                while (true)
                {
                    int count = 0, read;
                    while (count < buffer.Length && (read = _contentStream.Read(buffer, count, buffer.Length - count)) > 0)
                    {
                        count += read;
                    }
                    var put = Http.Create("PUT", location, _service);
                    put.Headers["Content-Range"] = count > 0
                        ? string.Format("bytes {0}-{1}/{2}", sent, sent + count - 1, length)
                        : string.Format("bytes */{0}", length);
                    using (var response = Http.Send(put, _contentType, buffer, count))
                    {
                        sent += count;
                        if ((int)response.StatusCode != 308)
                        {
                            ResponseBody = Http.FromJson<TResponse>(Http.ReadText(response));
                            Report(UploadStatus.Completed, sent, null);
                            return;
                        }
                    }
                    Report(UploadStatus.Uploading, sent, null);
                }
            }
            catch (Exception e)
            {
                Report(UploadStatus.Failed, sent, e);
                throw;
            }
        }

        private void Report(UploadStatus status, long bytesSent, Exception exception)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(new UploadProgress {Status = status, BytesSent = bytesSent, Exception = exception});
            }
        }

        private class UploadProgress : IUploadProgress
        {
            public UploadStatus Status { get; set; }

            public long BytesSent { get; set; }

            public Exception Exception { get; set; }
        }
    }
}
