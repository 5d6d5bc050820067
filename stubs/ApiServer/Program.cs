// Stand-in for the app's REST server: the endpoints NetHttp calls, over the in-memory Store.
// Run: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
// The data file is APISERVER_DATA, or seed.json beside the assembly.
using System.Globalization;
using System.Text.Json.Nodes;
using ApiServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

string dataPath = Environment.GetEnvironmentVariable("APISERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var store = new Store(dataPath);

var app = builder.Build();

// Every call but /token needs "bearer <token>" with a token this server issued.
app.Use(async (ctx, next) =>
{
    if (!ctx.Request.Path.Equals("/token", StringComparison.OrdinalIgnoreCase))
    {
        string header = ctx.Request.Headers.Authorization.ToString();
        int space = header.IndexOf(' ');
        ParentRow? parent = null;
        if (space > 0 && header.Substring(0, space).Equals("bearer", StringComparison.OrdinalIgnoreCase))
        {
            parent = store.ParentForAccessToken(header.Substring(space + 1).Trim());
        }
        if (parent == null)
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        ctx.Items["parent"] = parent;
    }
    await next();
});

app.MapPost("/token", async (HttpRequest request) =>
{
    if (!request.HasFormContentType)
    {
        return Results.BadRequest(new { error = "invalid_request" });
    }
    var form = await request.ReadFormAsync();
    ParentRow? parent;
    string grantType = form["grant_type"].ToString();
    if (grantType == "password")
    {
        parent = store.CheckPassword(form["username"].ToString(), form["password"].ToString());
    }
    else if (grantType == "refresh_token")
    {
        parent = store.UseRefreshToken(form["refresh_token"].ToString());
    }
    else
    {
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    }
    if (parent == null)
    {
        return Results.BadRequest(new { error = "invalid_grant" });
    }
    var tokens = store.IssueTokens(parent);
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = tokens.Access,
        ["token_type"] = "bearer",
        ["expires_in"] = Store.TokenLifetimeSeconds,
        ["refresh_token"] = tokens.Refresh
    });
});

app.MapGet("/login", (HttpContext ctx) =>
{
    var parent = ParentOf(ctx);
    return Results.Json(new { parent.UserGUID, UserFirstName = parent.FirstName, UserLastName = parent.LastName, UserTitle = parent.Title });
});

app.MapGet("/parentpupil", (HttpContext ctx) =>
{
    var parent = ParentOf(ctx);
    var pupils = store.PupilsOf(parent);
    return Results.Json(new
    {
        Pupils = pupils,
        Branches = store.BranchesOf(parent),
        ParentPupil = pupils.Select(p => new { parent.UserGUID, p.PupilID })
    });
});

app.MapGet("/notificationsetting", (HttpContext ctx) => Results.Json(new { ParentOf(ctx).NotificationValue }));

app.MapPost("/notificationsetting", async (HttpContext ctx) =>
{
    var body = await ReadBody(ctx.Request);
    int? value = GetInt(body, "NotificationValue");
    if (value == null)
    {
        return Results.BadRequest();
    }
    store.SetNotificationValue(ParentOf(ctx), value.Value);
    return Results.Json(new { NotificationValue = value.Value });
});

app.MapPost("/portfolio", async (HttpContext ctx) =>
{
    var body = await ReadBody(ctx.Request);
    int? pupilId = GetInt(body, "PupilID");
    if (pupilId == null)
    {
        return Results.BadRequest();
    }
    var pupil = store.PupilsOf(ParentOf(ctx)).FirstOrDefault(p => p.PupilID == pupilId);
    string branchKey = GetString(body, "BranchKey");
    if (pupil == null || (branchKey != "" && branchKey != store.BranchKeyOf(pupil)))
    {
        return Results.StatusCode(StatusCodes.Status403Forbidden);
    }
    return Results.Json(store.Portfolio(pupil.PupilID));
});

app.MapPost("/thumbnail", async (HttpContext ctx) =>
{
    var body = await ReadBody(ctx.Request);
    string branchKey = GetString(body, "BranchKey");
    string fileName = GetString(body, "FileName");
    bool ownBranch = store.BranchesOf(ParentOf(ctx)).Any(b => b.BranchKey == branchKey);
    byte[]? bytes = ownBranch ? store.GetFile(fileName) : null;
    if (bytes == null)
    {
        return Results.NotFound();
    }
    return Results.Bytes(bytes, "image/jpeg");
});

app.MapPost("/myvoice", async (HttpContext ctx) =>
{
    var parent = ParentOf(ctx);
    var body = await ReadBody(ctx.Request);
    string text = GetString(body, "VoiceComment");
    int? typeId = GetInt(body, "VoiceTypeID");
    int? pupilId = GetInt(body, "VoicePupilID");
    int? obsId = GetInt(body, "VoiceObsID");
    if (text == "" || (typeId != 2 && typeId != 3) || pupilId == null || obsId == null)
    {
        return Results.BadRequest();
    }
    var obs = store.ObservationOf(parent, obsId.Value);
    var pupil = store.PupilsOf(parent).FirstOrDefault(p => p.PupilID == pupilId);
    if (obs == null || pupil == null || obs.ObsPupilID != pupil.PupilID || GetString(body, "ParentGUID") != parent.UserGUID)
    {
        return Results.StatusCode(StatusCodes.Status403Forbidden);
    }
    if (!DateTime.TryParseExact(GetString(body, "VoiceDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
    {
        date = DateTime.Now;
    }
    var comment = new CommentRow
    {
        CommentPupilID = pupil.PupilID,
        CommentObsID = obs.ObsID,
        CommentDate = Store.ReadableDate(date),
        CommentUserName = typeId == 3 ? pupil.PupilFirstName + " " + pupil.PupilLastName : parent.FullName,
        CommentDescription = text
    };
    store.AddComment(comment);
    return Results.Json(comment);
});

app.MapPost("/profile", async (HttpContext ctx) =>
{
    var body = await ReadBody(ctx.Request);
    string firstName = GetString(body, "FirstName");
    string lastName = GetString(body, "LastName");
    string email = GetString(body, "EmailAddress");
    if (firstName == "" || lastName == "" || email == "")
    {
        return Results.BadRequest();
    }
    string title = GetString(body, "Title");
    int languageCode = GetInt(body, "LanguageCode") ?? 0;
    if (!store.UpdateProfile(ParentOf(ctx), title, firstName, lastName, email, languageCode))
    {
        return Results.StatusCode(StatusCodes.Status409Conflict);
    }
    return Results.Json(new { Title = title, FirstName = firstName, LastName = lastName, EmailAddress = email, LanguageCode = languageCode });
});

app.MapPost("/like", async (HttpContext ctx) =>
{
    var parent = ParentOf(ctx);
    var body = await ReadBody(ctx.Request);
    int? obsId = GetInt(body, "ObsID");
    bool? isLike = body?["IsLike"] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;
    if (obsId == null || isLike == null)
    {
        return Results.BadRequest();
    }
    if (store.ObservationOf(parent, obsId.Value) == null)
    {
        return Results.NotFound();
    }
    store.SetLike(parent, obsId.Value, isLike.Value);
    return Results.Json(new { ObsID = obsId.Value, IsLike = isLike.Value });
});

// Multipart: the "jsonContent" part holds an array with one observation, then each media's file
// and thumbnail follow as parts named by their file names.
app.MapPost("/observation", async (HttpContext ctx) =>
{
    var parent = ParentOf(ctx);
    if (!ctx.Request.HasFormContentType)
    {
        return Results.BadRequest();
    }
    var form = await ctx.Request.ReadFormAsync();
    string json = form["jsonContent"].ToString();
    var jsonFile = form.Files.GetFile("jsonContent");
    if (jsonFile != null)
    {
        using var reader = new StreamReader(jsonFile.OpenReadStream());
        json = await reader.ReadToEndAsync();
    }
    JsonObject? observation;
    try
    {
        var node = JsonNode.Parse(json, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        observation = (node is JsonArray array && array.Count > 0 ? array[0] : node) as JsonObject;
    }
    catch (System.Text.Json.JsonException)
    {
        observation = null;
    }
    if (observation == null)
    {
        return Results.BadRequest();
    }

    var ownPupils = store.PupilsOf(parent);
    var tagged = new List<PupilRow>();
    foreach (var item in observation["Pupils"] as JsonArray ?? new JsonArray())
    {
        int? pupilId = GetInt(item as JsonObject, "PupilID");
        var pupil = ownPupils.FirstOrDefault(p => p.PupilID == pupilId);
        if (pupil == null)
        {
            return Results.StatusCode(StatusCodes.Status403Forbidden);
        }
        if (!tagged.Contains(pupil))
        {
            tagged.Add(pupil);
        }
    }
    if (tagged.Count == 0)
    {
        return Results.BadRequest();
    }

    var photos = new List<NewPhoto>();
    foreach (var item in observation["Medias"] as JsonArray ?? new JsonArray())
    {
        var media = item as JsonObject;
        string file = GetString(media, "File");
        string thumb = GetString(media, "ThumbnailFile");
        var filePart = form.Files.FirstOrDefault(f => f.FileName == file);
        var thumbPart = form.Files.FirstOrDefault(f => f.FileName == thumb);
        if (file == "" || thumb == "" || filePart == null || thumbPart == null)
        {
            return Results.BadRequest();
        }
        int typeId = GetInt(media, "TypeID") ?? 0;
        store.SaveFile(Path.GetFileName(file), await ReadAll(filePart));
        string storedThumb = store.SaveFile(Path.GetFileName(thumb), await ReadAll(thumbPart));
        photos.Add(new NewPhoto(typeId, storedThumb));
    }

    if (!DateTime.TryParse(GetString(observation, "DateTimeObserved"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var observed))
    {
        observed = DateTime.Now;
    }
    foreach (var pupil in tagged)
    {
        store.AddObservation(parent, pupil, GetString(observation, "Title"), GetString(observation, "ObservationText"), observed, photos);
    }

    observation["DateTimeCompleted"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
    // The files stay here, so no media is handed back for the device to keep.
    observation["Medias"] = new JsonArray();
    return Results.Json(observation);
});

app.Run();

static ParentRow ParentOf(HttpContext ctx)
{
    return (ParentRow)ctx.Items["parent"]!;
}

static async Task<JsonObject?> ReadBody(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    try
    {
        return JsonNode.Parse(await reader.ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
    }
    catch (System.Text.Json.JsonException)
    {
        return null;
    }
}

static int? GetInt(JsonObject? body, string key)
{
    if (body?[key] is JsonValue value)
    {
        if (value.TryGetValue<int>(out var number))
        {
            return number;
        }
        if (value.TryGetValue<string>(out var text) && int.TryParse(text, out number))
        {
            return number;
        }
    }
    return null;
}

static string GetString(JsonObject? body, string key)
{
    return body?[key] is JsonValue value && value.TryGetValue<string>(out var text) ? text : "";
}

static async Task<byte[]> ReadAll(IFormFile file)
{
    using var stream = new MemoryStream();
    await file.CopyToAsync(stream);
    return stream.ToArray();
}
