// Stand-in of Google's sign-in and Drive v2 API under /googledrive: an authorize page that shows a code, a token
// endpoint (code and refresh grants, refusing tokens it never issued), userinfo, about (a 15 GB quota less what it
// keeps), files get / list (the q terms title, mimeType, trashed, 'id' in parents) / insert / delete and the
// resumable upload. Keeps the folders and files it is sent (with the modifiedDate sent, if any), in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Keeps tokens, uploads and items in static memory that every request shares and that is lost on
/// restart; unlike Google, neither sign-in nor token exchange checks a client id, secret or
/// redirect address.
/// </summary>
public static class GoogleDrive
{
    private const string FolderMimeType = "application/vnd.google-apps.folder";
    private const long QuotaBytesTotal = 15L * 1024 * 1024 * 1024;
    private const int PageSize = 100;

    private class Item
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string Title, MimeType, Description, OriginalFilename, FileExtension;
        public List<string> Parents = new();
        public DateTime Created = DateTime.UtcNow, Modified;
        public byte[] Content;
    }

    private class Upload
    {
        public JsonNode Metadata;
        public long Length;
        public MemoryStream Received = new();
    }

    private static readonly ConcurrentDictionary<string, string> Codes = new();
    private static readonly ConcurrentDictionary<string, bool> RefreshTokens = new();
    private static readonly ConcurrentDictionary<string, DateTime> AccessTokens = new();
    private static readonly ConcurrentDictionary<string, Upload> Uploads = new();
    private static readonly List<Item> Items = new();
    private static readonly Item Root = new() { Title = "My Drive", MimeType = FolderMimeType };

    private static string NewToken() => Guid.NewGuid().ToString("N");

    public static void Map(WebApplication app)
    {
        lock (Items) Items.Add(Root);

        app.MapGet("/googledrive/o/oauth2/auth", (string client_id) =>
        {
            var code = "4/" + NewToken();
            Codes[code] = client_id;
            return Results.Content($"<html><head><title>Success code={code}</title></head><body><p>Copy this code, " +
                $"switch to your application and paste it there:</p><p><code>{code}</code></p></body></html>", "text/html");
        });

        app.MapPost("/googledrive/o/oauth2/token", (HttpRequest request) =>
        {
            var form = request.Form;
            string refreshToken;
            if (form["grant_type"] == "authorization_code" && Codes.TryRemove(form["code"].ToString(), out _))
            {
                refreshToken = "1/" + NewToken();
                RefreshTokens[refreshToken] = true;
            }
            else if (form["grant_type"] == "refresh_token" && RefreshTokens.ContainsKey(form["refresh_token"].ToString()))
            {
                refreshToken = null;
            }
            else
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            }
            var accessToken = "ya29." + NewToken();
            AccessTokens[accessToken] = DateTime.UtcNow.AddHours(1);
            return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600, refresh_token = refreshToken });
        });

        var api = app.MapGroup("/googledrive").AddEndpointFilter(async (context, next) =>
        {
            var header = context.HttpContext.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && AccessTokens.TryGetValue(header.Substring(7), out var expires) && expires > DateTime.UtcNow
                ? await next(context)
                : Error(401, "Invalid Credentials");
        });

        api.MapGet("/oauth2/v2/userinfo", () => new { id = "1", email = "user@example.test", name = "Stand-in User" });

        api.MapGet("/drive/v2/about", () =>
        {
            lock (Items)
            {
                var used = Items.Sum(x => x.Content?.LongLength ?? 0);
                return Results.Json(new { kind = "drive#about", rootFolderId = Root.Id, quotaBytesTotal = QuotaBytesTotal.ToString(), quotaBytesUsedAggregate = used.ToString() });
            }
        });

        // The alt=media parameter is not read, so this returns metadata and never file content,
        // unlike Drive v2.
        api.MapGet("/drive/v2/files/{id}", (string id) =>
        {
            lock (Items)
            {
                var item = Items.FirstOrDefault(x => x.Id == id);
                return item != null ? Results.Json(ToJson(item)) : Error(404, "File not found: " + id);
            }
        });

        // The maxResults parameter is not read: a page always holds up to 100 items, and the page
        // token is the offset of its first item.
        api.MapGet("/drive/v2/files", (string q, string pageToken) =>
        {
            // Only equality terms and the in parents term are taken, and all are joined as by and;
            // unlike Drive, which also takes contains, or and not, any other term is skipped and
            // filters nothing.
            var terms = Regex.Matches(q ?? "", @"'((?:[^'\\]|\\.)*)'\s+in\s+parents|(\w+)\s*(!=|=)\s*(?:'((?:[^'\\]|\\.)*)'|(\w+))");
            lock (Items)
            {
                var found = Items.Where(item => item != Root && terms.All(term => Fits(item, term))).ToList();
                int start = int.Parse(pageToken ?? "0");
                return Results.Json(new
                {
                    kind = "drive#fileList",
                    items = found.Skip(start).Take(PageSize).Select(ToJson),
                    nextPageToken = start + PageSize < found.Count ? (start + PageSize).ToString() : null
                });
            }
        });

        api.MapPost("/drive/v2/files", async (HttpRequest request) =>
        {
            var item = FromJson(await JsonNode.ParseAsync(request.Body), null);
            lock (Items) Items.Add(item);
            return Results.Json(ToJson(item));
        });

        api.MapDelete("/drive/v2/files/{id}", (string id) =>
        {
            lock (Items)
            {
                return Items.RemoveAll(x => x.Id == id && x != Root) > 0 ? Results.NoContent() : Error(404, "File not found: " + id);
            }
        });

        api.MapPost("/upload/drive/v2/files", async (HttpRequest request) =>
        {
            var id = NewToken();
            Uploads[id] = new Upload
            {
                Metadata = await JsonNode.ParseAsync(request.Body),
                Length = long.Parse(request.Headers["X-Upload-Content-Length"].ToString())
            };
            request.HttpContext.Response.Headers.Location =
                $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?uploadType=resumable&upload_id={id}";
            return Results.Ok();
        });

        api.MapPut("/upload/drive/v2/files", async (HttpRequest request, string upload_id) =>
        {
            if (!Uploads.TryGetValue(upload_id ?? "", out var upload))
            {
                return Error(404, "Upload not found");
            }
            var range = Regex.Match(request.Headers.ContentRange.ToString(), @"bytes (\d+)-\d+/\d+");
            if (range.Success && long.Parse(range.Groups[1].Value) == upload.Received.Length)
            {
                await request.Body.CopyToAsync(upload.Received);
            }
            if (upload.Received.Length < upload.Length)
            {
                if (upload.Received.Length > 0)
                {
                    request.HttpContext.Response.Headers["Range"] = $"bytes=0-{upload.Received.Length - 1}";
                }
                return Results.StatusCode(308);
            }
            Uploads.TryRemove(upload_id, out _);
            var item = FromJson(upload.Metadata, upload.Received.ToArray());
            lock (Items) Items.Add(item);
            return Results.Json(ToJson(item));
        });
    }

    private static IResult Error(int code, string message) =>
        Results.Json(new { error = new { code, message } }, statusCode: code);

    private static bool Fits(Item item, Match term)
    {
        if (term.Groups[1].Success)
        {
            return item.Parents.Contains(Unescape(term.Groups[1].Value));
        }
        string value = term.Groups[4].Success ? Unescape(term.Groups[4].Value) : term.Groups[5].Value;
        // Every item counts as not trashed, since nothing here is ever moved to a trash; a field
        // other than these three gives null, so an = term on it never fits and a != term always
        // does.
        string actual = term.Groups[2].Value switch
        {
            "title" => item.Title,
            "mimeType" => item.MimeType,
            "trashed" => "false",
            _ => null
        };
        return (actual == value) == (term.Groups[3].Value == "=");
    }

    private static string Unescape(string value) => Regex.Replace(value, @"\\(.)", "$1");

    private static Item FromJson(JsonNode json, byte[] content) => new()
    {
        Title = (string)json["title"],
        MimeType = (string)json["mimeType"] ?? "application/octet-stream",
        Description = (string)json["description"],
        OriginalFilename = (string)json["originalFilename"],
        FileExtension = (string)json["fileExtension"],
        Modified = (DateTime?)json["modifiedDate"] ?? DateTime.UtcNow,
        Parents = json["parents"]?.AsArray().Select(x => (string)x["id"]).ToList() ?? new List<string> { Root.Id },
        Content = content
    };

    private static object ToJson(Item item) => new
    {
        kind = "drive#file",
        id = item.Id,
        title = item.Title,
        mimeType = item.MimeType,
        description = item.Description,
        originalFilename = item.OriginalFilename,
        fileExtension = item.FileExtension,
        labels = new { trashed = false },
        createdDate = item.Created.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
        modifiedDate = item.Modified.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
        parents = item.Parents.Select(x => new { kind = "drive#parentReference", id = x, isRoot = x == Root.Id }),
        fileSize = item.Content?.LongLength.ToString()
    };
}
