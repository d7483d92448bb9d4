/*
 * Navigates and changes a remote folder tree through a Provider. Folder listings are read in pages
 * of RequestLimit items by offset. RequestSubItemMini and SearchItems page through one folder,
 * while RequestFolderMini and CreateFolder walk a path one part at a time on top of
 * RequestSubItemMini. Create, upload, delete and file-info calls take a fresh token from
 * Provider.OnGetAuthToken on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxExplorer
    {
        /// <summary>
        /// Page size for listings. For example, a folder with 450 items is read at offsets 0, 200
        /// and 400.
        /// </summary>
        private const int RequestLimit = 200;
        public BoxExplorer(Provider provider)
        {
            Provider = provider;
        }
        public Provider Provider { get; private set; }

        public BoxItemMiniInfo RequestSubItemMini(BoxFolderMiniInfo folderMiniInfo, string subItemType, string subItemName)
        {
            BoxItemMiniInfo result = null;
            int totalItemCount;
            int offset = 0;
            do
            {
                // The loop ends when the folder is not found, a match is found, a page comes back
                // empty, or the offset reaches the latest reported total.
                var folderInfo = Provider.RequestFolderInfo(folderMiniInfo.Id, RequestLimit, offset);
                if (folderInfo == null || folderInfo.ItemCollection == null)//Folder not found
                    break;
                var totalCount = folderInfo.ItemCollection.TotalCount;
                totalItemCount = totalCount == null ? 0 : folderInfo.ItemCollection.TotalCount.Value;
                // Only a folder reported empty ends the search here; a missing total count is
                // treated as 0, which ends the search after the first page.
                if (totalCount == 0)
                    break;
                var items = folderInfo.ItemCollection.Entries;
                // The name is compared ignoring case in the current culture and the type must
                // match exactly; the first match on the page wins.
                result = items.FirstOrDefault(x => subItemName.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase) && x.Type == subItemType);
                if (result != null || !folderInfo.ItemCollection.Entries.Any())
                    break;
                offset += RequestLimit;
            } while (offset < totalItemCount);
            return result;
        }

        public BoxItemMiniInfo[] SearchItems(BoxFolderMiniInfo folder, Func<string, bool> fileCheck)
        {
            var entries = new List<BoxItemMiniInfo>();
            int offset = 0;
            int totalItemCount;
            var comparer = new BoxItemMiniInfoComparer();
            do
            {
                var folderInfo = Provider.RequestFolderInfo(folder.Id, RequestLimit, offset);
                if (folderInfo == null || folderInfo.ItemCollection == null || !folderInfo.ItemCollection.Entries.Any())
                    break;
                var items = folderInfo.ItemCollection.Entries;
                var newEntries = items.Where(x => fileCheck.Invoke(x.Name));
                // Union with this comparer keeps only the first item seen for each name, so a file
                // and a folder with the same name appear once.
                entries = entries.Union(newEntries, comparer).ToList();
                var totalCount = folderInfo.ItemCollection.TotalCount;
                // The total is re-read from each page, so the loop bound follows the latest count;
                // a missing total ends the loop after this page.
                totalItemCount = totalCount == null ? 0 : folderInfo.ItemCollection.TotalCount.Value;
                offset += RequestLimit;
            } while (offset < totalItemCount);

            return entries.ToArray();
        }
     
        public BoxFolderInfo RequestRootFolder()
        {
            var result = Provider.RequestFolderInfo(BoxFolderInfo.RootFolderId, 100);
            return result;
        }

        public BoxFolderInfo RequestFolder(string folderId)
        {
            var result = Provider.RequestFolderInfo(folderId, 100);
            return result;
        }

        public BoxFolderMiniInfo RequestFolderMini(BoxFolderMiniInfo startFolder, string[] path)
        {
            // An empty path returns startFolder itself. The first missing part makes the whole
            // lookup return null.
            var curItem = startFolder;
            foreach (var item in path)
            {
                var folderMini = RequestSubItemMini(curItem, "folder", item);
                if (folderMini == null)
                    return null;
                curItem = new BoxFolderMiniInfo(folderMini);
            }
            return curItem;
        }

        public BoxFolderMiniInfo CreateFolder(BoxFolderMiniInfo parentFolder, string[] path)
        {
            var curItem = parentFolder;
            foreach (var item in path)
            {
                // For the path ["a","b"], where "a" exists, "a" is reused and "b" is created
                // inside it; each created folder becomes the parent for the next part.
                var folderMini = RequestSubItemMini(curItem, "folder", item) ?? CreateFolder(curItem, item);
                curItem = new BoxFolderMiniInfo(folderMini);
            }
            return curItem;
        }

        public BoxFolderMiniInfo CreateFolder(BoxFolderMiniInfo parent, string name)
        {
            var authToken = Provider.OnGetAuthToken();
            var client = Provider.RestClient;
            var result = BoxFolderInfo.CreateFolder(client, authToken, parent, name);
            return result;
        }

        public BoxFileInfo RequestFileInfo(string id)
        {
            var authToken = Provider.OnGetAuthToken();
            var client = Provider.RestClient;
            var result = BoxFileInfo.RequestInstance(client, authToken, id);
            return result;
        }

        /// <summary>
        /// The default timeout is 3,600,000 ms, one hour. The client's earlier timeout is read
        /// first and restored in finally, so a failed or null-argument call does not leave the
        /// shared upload client changed.
        /// </summary>
        public BoxFileInfo UploadFile(BoxFolderMiniInfo folder, FileInfo localFile, int timeout = 3600000)
        {
            Log.Debug("UploadFile. FolderId: \"{0}\"; LocalFile: \"{1}\"", folder == null ? null : folder.Id, localFile == null ? null : localFile.FullName);
            var uploadClient = Provider.UploadClient;
            var preTimout = uploadClient.Timeout;
            BoxFileInfo result;
            try
            {
                if (folder == null)
                    throw new ArgumentNullException("folder");
                if (localFile == null)
                    throw new ArgumentNullException("localFile");
                var authToken = Provider.OnGetAuthToken();
                uploadClient.Timeout = timeout;
                result = BoxFileInfo.UploadFile(uploadClient, authToken, folder, localFile);
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so callers still see the original exception type.
                Log.ErrorException("UploadFile", ex);
                throw;
            }
            finally
            {
                uploadClient.Timeout = preTimout;
            }
            return result;
        }
             

        public void DeleteFile(string id, bool permanently)
        {
            var authToken = Provider.OnGetAuthToken();
            var restClient = Provider.RestClient;
            BoxFileInfo.DeleteFile(restClient, authToken, id, permanently);
        }

        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
    }
}
