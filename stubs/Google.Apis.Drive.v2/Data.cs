// Stand-in for the old Google.Apis.Drive.v2 client: the data classes the Google Drive destination reads
// and sends, with their JSON names.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
        [JsonProperty("selfLink")] public string SelfLink { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("mimeType")] public string MimeType { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("originalFilename")] public string OriginalFilename { get; set; }
        [JsonProperty("fileExtension")] public string FileExtension { get; set; }
        [JsonProperty("fileSize")] public string FileSize { get; set; }
        [JsonProperty("createdDate")] public string CreatedDate { get; set; }
        [JsonProperty("modifiedDate")] public string ModifiedDate { get; set; }
        [JsonProperty("parents")] public IList<ParentReference> Parents { get; set; }
        [JsonProperty("labels")] public LabelsData Labels { get; set; }

        /// <summary>
        /// Only the trashed label is kept here; the library's LabelsData also has starred, hidden,
        /// restricted and viewed labels.
        /// </summary>
        public class LabelsData
        {
            [JsonProperty("trashed")] public bool? Trashed { get; set; }
        }
    }

    public class ParentReference
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
        [JsonProperty("selfLink")] public string SelfLink { get; set; }
        [JsonProperty("isRoot")] public bool? IsRoot { get; set; }
    }

    /// <summary>
    /// The library's FileList also carries kind, etag and link fields, which this stub leaves out.
    /// </summary>
    public class FileList
    {
        [JsonProperty("items")] public IList<File> Items { get; set; }
        [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
    }

    public class About
    {
        [JsonProperty("rootFolderId")] public string RootFolderId { get; set; }
        [JsonProperty("quotaBytesTotal")] public string QuotaBytesTotal { get; set; }
        [JsonProperty("quotaBytesUsedAggregate")] public string QuotaBytesUsedAggregate { get; set; }
    }
}
