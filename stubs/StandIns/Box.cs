// Stand-in of the Box service: the sign-in (an authorize page that shows a code to paste, the token endpoint for the
// code and refresh grants) and the 2.0 API the Box destination calls (users/me, folders, files, uploads with the
// 409 conflict, delete and trash). Keeps the folders and files it is sent in memory; lists them at /box/items. Dates
// are answered with an offset, as Box gives them; an upload's content_modified_at is kept as the file's modified time.
using System.Globalization;
using System.Security.Cryptography;

public static class Box
{
    private class Item
    {
        public string Id, Type, Name, ParentId;
        public byte[] Content;
        public int Versions = 1;
        public bool Trashed;
        public DateTime CreatedAt = DateTime.UtcNow, ModifiedAt = DateTime.UtcNow;
    }

    private static readonly object Sync = new();
    private static readonly Dictionary<string, Item> Items = new() { ["0"] = new Item { Id = "0", Type = "folder", Name = "All Files" } };
    private static readonly HashSet<string> Codes = new(), RefreshTokens = new();
    private static readonly Dictionary<string, DateTime> AccessTokens = new();
    private static int _lastId = 1000;

    public static void Map(WebApplication app)
    {
        // Box sends the code to the app's redirect URI; this page ignores redirect_uri and state
        // and shows the code to paste.
        app.MapGet("/box/app/api/oauth2/authorize", (string client_id) =>
        {
            string code = NewToken();
            lock (Sync) Codes.Add(code);
            return Results.Content($"<html><body><p>Box stand-in: allow {client_id} to access the account of Stand-in User.</p>" +
                                   $"<p>Paste this code into the program: <code>{code}</code></p></body></html>", "text/html");
        });
        app.MapPost("/box/oauth2/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (Sync)
            {
                bool granted = form["grant_type"] == "authorization_code" ? Codes.Remove(form["code"].ToString())
                    : form["grant_type"] == "refresh_token" && RefreshTokens.Remove(form["refresh_token"].ToString());
                // No client_secret is checked and any non-empty client_id passes; Box rejects a
                // wrong client secret.
                if (!granted || string.IsNullOrEmpty(form["client_id"]))
                    return Results.Json(new { error = "invalid_grant", error_description = "The code or refresh token is not valid." }, statusCode: 400);
                string accessToken = NewToken(), refreshToken = NewToken();
                AccessTokens[accessToken] = DateTime.UtcNow.AddHours(1);
                RefreshTokens.Add(refreshToken);
                return Results.Json(new { access_token = accessToken, expires_in = 3600, token_type = "bearer", refresh_token = refreshToken });
            }
        });
        app.MapGet("/box/items", () => { lock (Sync) return Items.Values.Select(x => new { x.Id, x.Type, x.Name, x.ParentId, Size = x.Content?.Length, x.Versions, x.Trashed }).ToArray(); });

        var api = app.MapGroup("/box").AddEndpointFilter(async (context, next) =>
        {
            string header = context.HttpContext.Request.Headers.Authorization.ToString();
            bool valid;
            lock (Sync)
                valid = header.StartsWith("Bearer ") && AccessTokens.TryGetValue(header[7..], out var expires) && expires > DateTime.UtcNow;
            if (valid)
                return await next(context);
            context.HttpContext.Response.Headers.WWWAuthenticate =
                "Bearer realm=\"Service\", error=\"invalid_token\", error_description=\"The access token provided is invalid.\"";
            return Results.StatusCode(401);
        });
        // Always the same user and quota, whatever the token; Box answers for the token's own
        // user.
        api.MapGet("/2.0/users/me", () => Results.Json(new
        {
            type = "user", id = "1", name = "Stand-in User", login = "user@example.test", created_at = "2026-01-01T00:00:00-08:00",
            modified_at = "2026-01-01T00:00:00-08:00", language = "en", space_amount = 10737418240L, space_used = UsedSpace(),
            max_upload_size = 2147483648L, status = "active", job_title = "", phone = "", address = "", avatar_url = ""
        }));
        api.MapGet("/2.0/folders/{id}", (string id, int? limit, int? offset) =>
        {
            lock (Sync)
                return Find(id, "folder") is { } folder ? Results.Json(Folder(folder, limit ?? 100, offset ?? 0)) : NotFound();
        });
        api.MapPost("/2.0/folders", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            string name = body.GetProperty("name").GetString(), parentId = body.GetProperty("parent").GetProperty("id").GetString();
            lock (Sync)
            {
                if (Find(parentId, "folder") == null)
                    return NotFound();
                if (Child(parentId, name) is { } existing)
                    return Conflict(existing);
                var folder = Add("folder", name, parentId, null);
                return Results.Json(Folder(folder, 100, 0), statusCode: 201);
            }
        });
        api.MapGet("/2.0/files/{id}", (string id) => { lock (Sync) return Find(id, "file") is { } file ? Results.Json(Mini(file)) : NotFound(); });
        api.MapPost("/upload/api/2.0/files/content", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files.First();
            string name = string.IsNullOrEmpty(form["filename"]) ? file.FileName : form["filename"].ToString(), parentId = form["parent_id"];
            byte[] content = await Read(file);
            lock (Sync)
            {
                if (Find(parentId, "folder") == null)
                    return NotFound();
                if (Child(parentId, name) is { } existing)
                    return Conflict(existing);
                var added = Add("file", name, parentId, content);
                // Kept as modified_at, and content_modified_at is never returned; Box reports the
                // two separately.
                if (DateTime.TryParse(form["content_modified_at"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var modifiedAt))
                    added.ModifiedAt = modifiedAt;
                return Results.Json(new { total_count = 1, entries = new[] { Mini(added) } }, statusCode: 201);
            }
        });
        api.MapPost("/upload/api/2.0/files/{id}/content", async (string id, HttpRequest request) =>
        {
            byte[] content = await Read((await request.ReadFormAsync()).Files.First());
            lock (Sync)
            {
                if (Find(id, "file") is not { } file)
                    return NotFound();
                file.Content = content;
                file.Versions++;
                file.ModifiedAt = DateTime.UtcNow;
                return Results.Json(new { total_count = 1, entries = new[] { Mini(file) } }, statusCode: 201);
            }
        });
        api.MapDelete("/2.0/files/{id}", (string id) =>
        {
            lock (Sync)
            {
                if (Find(id, "file") is not { } file)
                    return NotFound();
                file.Trashed = true;
                return Results.NoContent();
            }
        });
        api.MapDelete("/2.0/files/{id}/trash", (string id) =>
        {
            lock (Sync)
                return Items.TryGetValue(id, out var file) && file.Trashed && Items.Remove(id) ? Results.NoContent() : NotFound();
        });
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private static long UsedSpace() { lock (Sync) return Items.Values.Sum(x => (long?)x.Content?.Length ?? 0); }

    private static async Task<byte[]> Read(IFormFile file)
    {
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return stream.ToArray();
    }

    private static Item Find(string id, string type) =>
        id != null && Items.TryGetValue(id, out var item) && item.Type == type && !item.Trashed ? item : null;

    private static IEnumerable<Item> Children(string parentId) =>
        Items.Values.Where(x => x.ParentId == parentId && !x.Trashed).OrderBy(x => long.Parse(x.Id));

    private static Item Child(string parentId, string name) =>
        Children(parentId).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

    private static Item Add(string type, string name, string parentId, byte[] content)
    {
        var item = new Item { Id = (++_lastId).ToString(), Type = type, Name = name, ParentId = parentId, Content = content };
        Items[item.Id] = item;
        return item;
    }

    private static Dictionary<string, object> Mini(Item item)
    {
        var result = new Dictionary<string, object>
        {
            ["type"] = item.Type, ["id"] = item.Id, ["name"] = item.Name, ["sequence_id"] = (item.Versions - 1).ToString(),
            ["etag"] = (item.Versions - 1).ToString(), ["created_at"] = item.CreatedAt.ToString("yyyy-MM-ddTHH:mm:sszzz"),
            ["modified_at"] = item.ModifiedAt.ToString("yyyy-MM-ddTHH:mm:sszzz"), ["item_status"] = "active"
        };
        if (item.Content != null)
            result["size"] = item.Content.Length;
        return result;
    }

    private static Dictionary<string, object> Folder(Item folder, int limit, int offset)
    {
        var result = Mini(folder);
        var path = new List<Item>();
        for (var parent = folder.ParentId; parent != null; parent = Items[parent].ParentId)
            path.Insert(0, Items[parent]);
        if (folder.ParentId != null)
            result["parent"] = Mini(Items[folder.ParentId]);
        result["path_collection"] = new { total_count = path.Count, entries = path.Select(Mini) };
        var children = Children(folder.Id).ToArray();
        result["item_collection"] = new { total_count = children.Length, entries = children.Skip(offset).Take(limit).Select(Mini), offset, limit };
        return result;
    }

    private static IResult NotFound() => Error(404, "not_found", "Not Found", null);

    private static IResult Conflict(Item existing) =>
        Error(409, "item_name_in_use", "Item with the same name already exists", new { conflicts = Mini(existing) });

    private static IResult Error(int status, string code, string message, object contextInfo) => Results.Json(new
    {
        type = "error", status, code, context_info = contextInfo, help_url = "http://developers.box.com/docs/#errors", message,
        request_id = NewToken()
    }, statusCode: status);
}
