// Stand-in for Google.GData.Client's MediaFileSource: a local file read as upload content.
using System.IO;

namespace Google.GData.Client
{
    public class MediaFileSource
    {
        private readonly string _fileName;

        public MediaFileSource(string fileName, string contentType)
        {
            _fileName = fileName;
            ContentType = contentType;
        }

        public string ContentType { get; private set; }

        public long ContentLength
        {
            get { return new FileInfo(_fileName).Length; }
        }

        public Stream GetDataStream()
        {
            return File.OpenRead(_fileName);
        }
    }
}
