using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// Folder and file operations of the Live REST API over a Provider. Folders are walked by name
    /// from a start folder.
    /// </summary>
    public class SkyDriveExplorer
    {
        public SkyDriveExplorer(Provider provider)
        {
            Provider = provider;
        }

        public Provider Provider { get; private set; }

        public SkyDriveFolderInfo RequestRootFolder()
        {
            return new SkyDriveFolderInfo(Request(new RestRequest("me/skydrive")));
        }

        /// <summary>
        /// Walks the folder names down from the folder; null when one of them is missing.
        /// </summary>
        public SkyDriveFolderInfo RequestFolder(SkyDriveFolderInfo folder, string[] path)
        {
            var curItem = folder;
            foreach (var name in path)
            {
                curItem = RequestSubItem(curItem, "folder", name) as SkyDriveFolderInfo;
                if (curItem == null)
                    return null;
            }
            return curItem;
        }

        /// <summary>
        /// The item of the type at the path's last name, in the folder its other names lead to; null
        /// when either is missing.
        /// </summary>
        public SkyDriveFileSystemItem RequestFileSystemItem(SkyDriveFolderInfo folder, string[] path, string type)
        {
            var parent = RequestFolder(folder, path.Take(path.Length - 1).ToArray());
            return parent == null ? null : RequestSubItem(parent, type, path[path.Length - 1]);
        }

        /// <summary>
        /// Each level is looked up first and created only when absent, so the call can be repeated
        /// on the same path.
        /// </summary>
        public SkyDriveFolderInfo CreateFolder(SkyDriveFolderInfo folder, string[] path)
        {
            var curItem = folder;
            foreach (var name in path)
            {
                curItem = RequestSubItem(curItem, "folder", name) as SkyDriveFolderInfo ?? CreateFolder(curItem, name);
            }
            return curItem;
        }

        public SkyDriveFolderInfo CreateFolder(SkyDriveFolderInfo parent, string name)
        {
            var request = new RestRequest("{folderId}", Method.POST)
                .AddUrlSegment("folderId", parent.Id)
                .AddParameter("application/json", new JObject {["name"] = name}.ToString(), ParameterType.RequestBody);
            return new SkyDriveFolderInfo(Request(request));
        }

        /// <summary>
        /// Puts the file's content under its name into the folder, replacing a file of that name;
        /// the timeout is in milliseconds.
        /// </summary>
        public SkyDriveFileInfo UploadFile(SkyDriveFolderInfo folder, FileInfo localFile, int timeout)
        {
            Log.Debug("UploadFile. FolderId: \"{0}\"; LocalFile: \"{1}\"", folder == null ? null : folder.Id, localFile == null ? null : localFile.FullName);

            #region Argument Checking

            if (folder == null)
                throw new ArgumentNullException("folder");
            if (localFile == null)
                throw new ArgumentNullException("localFile");

            #endregion

            var request = new RestRequest("{folderId}/files/{name}", Method.PUT) {Timeout = timeout}
                .AddUrlSegment("folderId", folder.Id)
                .AddUrlSegment("name", localFile.Name)
                .AddParameter("application/octet-stream", File.ReadAllBytes(localFile.FullName), ParameterType.RequestBody);
            return new SkyDriveFileInfo(Request(request));
        }

        /// <summary>
        /// Null while the service does not know the id.
        /// </summary>
        public SkyDriveFileInfo RequestFileInfo(string id)
        {
            var response = Provider.Execute(new RestRequest("{id}").AddUrlSegment("id", id));
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            return new SkyDriveFileInfo(Check(response));
        }

        public void DeleteFile(string id)
        {
            Check(Provider.Execute(new RestRequest("{id}", Method.DELETE).AddUrlSegment("id", id)));
        }

        public SkyDriveFileSystemItem[] SearchItems(SkyDriveFolderInfo folder, Func<string, bool> fileCheck)
        {
            return RequestItems(folder).Where(x => fileCheck(x.Name)).ToArray();
        }

        private SkyDriveFileSystemItem[] RequestItems(SkyDriveFolderInfo folder)
        {
            var data = Request(new RestRequest("{folderId}/files").AddUrlSegment("folderId", folder.Id));
            return data["data"].Select(x => SkyDriveFileSystemItem.Create((JObject) x)).ToArray();
        }

        /// <summary>
        /// The first item of the folder with the type and a name that matches ignoring case.
        /// </summary>
        private SkyDriveFileSystemItem RequestSubItem(SkyDriveFolderInfo folder, string type, string name)
        {
            return RequestItems(folder).FirstOrDefault(x => x.Type == type && name.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        private JObject Request(IRestRequest request)
        {
            return Check(Provider.Execute(request));
        }

        private static JObject Check(IRestResponse response)
        {
            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            return string.IsNullOrEmpty(response.Content) ? null : JObject.Parse(response.Content);
        }

        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
    }
}
