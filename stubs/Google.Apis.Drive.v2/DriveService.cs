// Stand-in for the old Google.Apis.Drive.v2 client: the service, its files and about resources and the
// resumable insert, as the Google Drive destination calls them.
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using File = Google.Apis.Drive.v2.Data.File;

namespace Google.Apis.Drive.v2
{
    public class DriveService : BaseClientService
    {
        /// <summary>
        /// Only the full Drive scope exists here; the library's enum also has narrower scopes, such
        /// as drive.file and drive.readonly.
        /// </summary>
        public enum Scopes
        {
            [StringValue("https://www.googleapis.com/auth/drive")]
            Drive
        }

        public DriveService(Initializer initializer)
            : base(initializer)
        {
            Files = new FilesResource(this);
            About = new AboutResource(this);
        }

        public FilesResource Files { get; private set; }

        public AboutResource About { get; private set; }

        /// <summary>
        /// The Drive API; GOOGLEDRIVE_DRIVE_URI replaces it when set.
        /// </summary>
        public override string BaseUri
        {
            get { return Environment.GetEnvironmentVariable("GOOGLEDRIVE_DRIVE_URI") ?? "https://www.googleapis.com/drive/v2/"; }
        }

        /// <summary>
        /// The Drive media upload address; GOOGLEDRIVE_UPLOAD_URI replaces it when set.
        /// </summary>
        public string UploadUri
        {
            get { return Environment.GetEnvironmentVariable("GOOGLEDRIVE_UPLOAD_URI") ?? "https://www.googleapis.com/upload/drive/v2/"; }
        }
    }

    public class FilesResource
    {
        private readonly DriveService _service;

        public FilesResource(DriveService service)
        {
            _service = service;
        }

        public ListRequest List()
        {
            return new ListRequest(_service);
        }

        public GetRequest Get(string fileId)
        {
            return new GetRequest(_service, fileId);
        }

        public InsertRequest Insert(File body)
        {
            return new InsertRequest(_service, body);
        }

        public InsertMediaUpload Insert(File body, Stream stream, string contentType)
        {
            return new InsertMediaUpload(_service, body, stream, contentType);
        }

        public DeleteRequest Delete(string fileId)
        {
            return new DeleteRequest(_service, fileId);
        }

        public class ListRequest : ClientServiceRequest<FileList>
        {
            public ListRequest(DriveService service)
                : base(service, "GET", "files")
            { }

            public string Q { get; set; }

            public string PageToken { get; set; }

            /// <summary>
            /// Only q and pageToken are sent, and a null one is left out of the query; the
            /// library's list request also has options such as maxResults, which this stub lacks.
            /// </summary>
            protected override void AddParameters(IDictionary<string, string> parameters)
            {
                parameters["q"] = Q;
                parameters["pageToken"] = PageToken;
            }
        }

        public class GetRequest : ClientServiceRequest<File>
        {
            public GetRequest(DriveService service, string fileId)
                : base(service, "GET", "files/" + Uri.EscapeDataString(fileId))
            { }
        }

        public class InsertRequest : ClientServiceRequest<File>
        {
            private readonly File _body;

            public InsertRequest(DriveService service, File body)
                : base(service, "POST", "files")
            {
                _body = body;
            }

            /// <summary>
            /// Only the metadata is sent as the body; the library's insert options, such as convert
            /// and ocr, do not exist here.
            /// </summary>
            protected override object Body
            {
                get { return _body; }
            }
        }

        public class DeleteRequest : ClientServiceRequest<string>
        {
            public DeleteRequest(DriveService service, string fileId)
                : base(service, "DELETE", "files/" + Uri.EscapeDataString(fileId))
            { }
        }

        public class InsertMediaUpload : ResumableUpload<File, File>
        {
            public InsertMediaUpload(DriveService service, File body, Stream stream, string contentType)
                : base(service, service.UploadUri + "files", body, stream, contentType)
            { }
        }
    }

    public class AboutResource
    {
        private readonly DriveService _service;

        public AboutResource(DriveService service)
        {
            _service = service;
        }

        public GetRequest Get()
        {
            return new GetRequest(_service);
        }

        public class GetRequest : ClientServiceRequest<About>
        {
            public GetRequest(DriveService service)
                : base(service, "GET", "about")
            { }
        }
    }
}
