// Stand-in of OneDrive through Microsoft Graph (v1.0 /me and the drive item calls) with its sign-in (an authorize
// page showing a code, the token endpoint): keeps the folders and files it is sent, in memory.
public static class OneDriveGraph
{
    private static readonly OneDriveSignIn SignIn = new("Graph User");
    private static readonly OneDriveDrive Drive = new();

    public static void Map(WebApplication app)
    {
        SignIn.Map(app, "/onedrive-graph/login/common/oauth2/v2.0/authorize", "/onedrive-graph/login/common/oauth2/v2.0/token");
        var api = app.MapGroup("/onedrive-graph/v1.0").AddEndpointFilter(SignIn.Check);
        api.MapGet("/me", () => new { id = SignIn.UserName, displayName = SignIn.UserName });
        api.MapMethods("/me/drive/{**address}", ["GET", "POST", "PUT", "DELETE"], Serve);
    }

    /// <summary>
    /// Items are addressed as root, root:/PATH: or items/ID, then /children or /content.
    /// </summary>
    private static async Task<IResult> Serve(string address, HttpRequest request)
    {
        string target = address, part = "";
        if (address.StartsWith("root:/"))
        {
            var colon = address.IndexOf(':', 6);
            target = colon < 0 ? address : address[..colon];
            part = colon < 0 ? "" : address[(colon + 1)..];
        }
        else if (address.EndsWith("/children") || address.EndsWith("/content"))
        {
            target = address[..address.LastIndexOf('/')];
            part = address[address.LastIndexOf('/')..];
        }
        OneDriveDrive.Item item = target == "root" ? Drive.Root
            : target.StartsWith("items/") ? Drive.Get(target[6..])
            : target.StartsWith("root:/") ? Find(target[6..])
            : null;

        switch (request.Method, part)
        {
            case ("PUT", "/content"):
                // Uploads are taken only by path under root; unlike Graph, a PUT to
                // items/ID/content or to a path under an item id gets 404 here.
                var parent = target.StartsWith("root:/") ? Find(Path.GetDirectoryName(target[6..])) : null;
                if (parent is not { IsFolder: true }) return NotFound(address);
                var content = new MemoryStream();
                await request.Body.CopyToAsync(content);
                return Results.Json(Item(Drive.Add(parent.Id, Path.GetFileName(target), content.ToArray())), statusCode: 201);
            case (_, _) when item == null:
                return NotFound(address);
            case ("GET", ""):
                return Results.Json(Item(item));
            case ("GET", "/children") when item.IsFolder:
                return Results.Json(new { value = Drive.Children(item.Id).Select(Item) });
            case ("GET", "/content") when !item.IsFolder:
                // Graph answers a content download with a 302 redirect to a download address; this
                // returns the bytes directly.
                return Results.Bytes(item.Content);
            case ("POST", "/children") when item.IsFolder:
                var body = await request.ReadFromJsonAsync<System.Text.Json.Nodes.JsonObject>();
                var name = (string)body["name"];
                if (Drive.Child(item.Id, name) != null)
                    return OneDriveSignIn.Error(409, "nameAlreadyExists", $"The name '{name}' is already used.");
                return Results.Json(Item(Drive.Add(item.Id, name, null)), statusCode: 201);
            case ("DELETE", ""):
                return Drive.Delete(item.Id) ? Results.NoContent() : NotFound(address);
            default:
                return OneDriveSignIn.Error(400, "invalidRequest", $"{request.Method} {address} is not served.");
        }
    }

    private static OneDriveDrive.Item Find(string path)
    {
        var item = Drive.Root;
        foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            item = item == null ? null : Drive.Child(item.Id, name);
        }
        return item;
    }

    private static object Item(OneDriveDrive.Item item) => new Dictionary<string, object>
    {
        ["id"] = item.Id, ["name"] = item.Name, ["size"] = item.Content?.Length ?? 0,
        ["createdDateTime"] = item.Created, ["lastModifiedDateTime"] = item.Updated,
        [item.IsFolder ? "folder" : "file"] = new { }
    };

    private static IResult NotFound(string address) => OneDriveSignIn.Error(404, "itemNotFound", $"'{address}' does not exist.");
}
