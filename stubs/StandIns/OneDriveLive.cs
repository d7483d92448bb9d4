// Stand-in of OneDrive's Live API (REST v5.0) with its sign-in (an authorize page showing a code, the token
// endpoint): keeps the folders and files it is sent, in memory. Its sign-in and drive classes serve the Graph
// stand-in (OneDriveGraph.cs) too.
using System.Collections.Concurrent;

public static class OneDriveLive
{
    private static readonly OneDriveSignIn SignIn = new("Live User");
    private static readonly OneDriveDrive Drive = new();

    public static void Map(WebApplication app)
    {
        SignIn.Map(app, "/onedrive-live/login/oauth20_authorize.srf", "/onedrive-live/login/oauth20_token.srf");
        var api = app.MapGroup("/onedrive-live/v5.0").AddEndpointFilter(SignIn.Check);
        api.MapGet("/me", () => new { id = SignIn.UserName, name = SignIn.UserName });
        api.MapGet("/me/skydrive", () => Item(Drive.Root));
        api.MapGet("/{id}", (string id) => Drive.Get(id) is { } item ? Results.Json(Item(item)) : NotFound(id));
        api.MapGet("/{id}/files", (string id) => Drive.Get(id) is { IsFolder: true }
            ? Results.Json(new { data = Drive.Children(id).Select(Item) }) : NotFound(id));
        api.MapPost("/{id}", async (string id, HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            if (Drive.Get(id) is not { IsFolder: true }) return NotFound(id);
            if (Drive.Child(id, body["name"]) != null)
                return OneDriveSignIn.Error(400, "resource_already_exists", $"The name '{body["name"]}' is already used.");
            return Results.Json(Item(Drive.Add(id, body["name"], null)), statusCode: 201);
        });
        api.MapPut("/{id}/files/{name}", async (string id, string name, HttpRequest request) =>
        {
            if (Drive.Get(id) is not { IsFolder: true }) return NotFound(id);
            var content = new MemoryStream();
            await request.Body.CopyToAsync(content);
            var item = Drive.Add(id, name, content.ToArray());
            return Results.Json(new { id = item.Id, name = item.Name, source = $"/{item.Id}/content" }, statusCode: 201);
        });
        api.MapDelete("/{id}", (string id) => Drive.Delete(id) ? Results.NoContent() : NotFound(id));
    }

    private static object Item(OneDriveDrive.Item item) => new
    {
        id = item.Id, name = item.Name, type = item.IsFolder ? "folder" : "file", size = item.Content?.Length ?? 0,
        parent_id = item.ParentId, created_time = item.Created, updated_time = item.Updated
    };

    private static IResult NotFound(string id) => OneDriveSignIn.Error(404, "resource_not_found", $"'{id}' does not exist.");
}

/// <summary>
/// A sign-in service: the authorize page shows a code to paste; the token endpoint issues tokens for a code
/// (grant authorization_code) or a refresh token (grant refresh_token), each used once, and refuses any other.
/// </summary>
public class OneDriveSignIn(string userName)
{
    private readonly ConcurrentDictionary<string, bool> _codes = new(), _refreshTokens = new(), _accessTokens = new();

    public string UserName => userName;

    public void Map(WebApplication app, string authorizePath, string tokenPath)
    {
        app.MapGet(authorizePath, () => Results.Content(
            $"<html><body><p>Signed in as {userName}. Paste this code into the program:</p><p><b>{Issue(_codes)}</b></p></body></html>\n",
            "text/html"));
        app.MapPost(tokenPath, async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var valid = (string)form["grant_type"] switch
            {
                "authorization_code" => _codes.TryRemove((string)form["code"] ?? "", out _),
                "refresh_token" => _refreshTokens.TryRemove((string)form["refresh_token"] ?? "", out _),
                _ => false
            };
            return valid
                ? Results.Json(new { token_type = "bearer", expires_in = 3600, access_token = Issue(_accessTokens), refresh_token = Issue(_refreshTokens) })
                : Results.Json(new { error = "invalid_grant", error_description = "The code or refresh token was not issued here, or was used." }, statusCode: 400);
        });
    }

    /// <summary>
    /// Lets a request through only with an access token issued here.
    /// </summary>
    public async ValueTask<object> Check(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var header = (string)context.HttpContext.Request.Headers.Authorization ?? "";
        // In this stub, an access token issued here stays accepted for as long as the process
        // runs, even though the token reply states expires_in 3600; a real Microsoft sign-in stops
        // accepting an access token once its stated lifetime has passed.
        return header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) && _accessTokens.ContainsKey(header[7..].Trim())
            ? await next(context)
            : Error(401, "InvalidAuthenticationToken", "The access token was not issued here.");
    }

    public static IResult Error(int status, string code, string message) =>
        Results.Json(new { error = new { code, message } }, statusCode: status);

    private static string Issue(ConcurrentDictionary<string, bool> issued)
    {
        var token = Guid.NewGuid().ToString("N");
        issued[token] = true;
        return token;
    }
}

/// <summary>
/// A drive: folders and files under a root, each with an id, kept in memory.
/// </summary>
public class OneDriveDrive
{
    public class Item
    {
        public string Id, Name, ParentId;
        public byte[] Content;
        public DateTime Created, Updated;
        public bool IsFolder => Content == null;
    }

    private readonly Dictionary<string, Item> _items = new();
    private int _lastId;

    public OneDriveDrive() => Root = Add(null, "root", null);

    public Item Root { get; }

    public Item Get(string id)
    {
        lock (_items) return _items.GetValueOrDefault(id);
    }

    public Item[] Children(string id)
    {
        lock (_items) return _items.Values.Where(x => x.ParentId == id).OrderBy(x => x.Name).ToArray();
    }

    public Item Child(string id, string name)
    {
        lock (_items) return _items.Values.FirstOrDefault(x => x.ParentId == id && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Adds a folder (no content) or a file; a file replaces the file of its name.
    /// </summary>
    public Item Add(string parentId, string name, byte[] content)
    {
        lock (_items)
        {
            var now = DateTime.UtcNow;
            if (content != null && Child(parentId, name) is { IsFolder: false } file)
            {
                file.Content = content;
                file.Updated = now;
                return file;
            }
            var item = new Item
            {
                Id = (content == null ? "folder." : "file.") + ++_lastId, Name = name, ParentId = parentId, Content = content,
                Created = now, Updated = now
            };
            return _items[item.Id] = item;
        }
    }

    public bool Delete(string id)
    {
        lock (_items) return id != Root.Id && _items.Remove(id);
    }
}
