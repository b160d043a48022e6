// Stand-in for the maker's REST services that the app calls through RestSharp: login, sign-up and
// password recovery, the virtual card points services, the points assigners, the incident alert
// business rule, the verification system, translations and image recognition. A minimal API on
// 127.0.0.1:5080 (--urls or ASPNETCORE_URLS change it) working on JSON files: the seeds in Data/
// are copied on first start to the working folder OBRALOR_BACKEND_DATA (default
// <LocalApplicationData>/ObraLor/backend), where every change goes. The cards live in the virtual
// card database that the app reads through the Firebase.Database stand-in
// (firebase/spots-realtime-db.example/virtualcards.json under the store folder, StoreFolder.cs of
// stubs/Firebase.Database). GET /resources/... serves the files under resources/ of that folder:
// the JSON resources the app downloads.
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;
using ObraLor.Stubs;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

var data = Environment.GetEnvironmentVariable("OBRALOR_BACKEND_DATA");
if (string.IsNullOrEmpty(data))
    data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObraLor", "backend");
Directory.CreateDirectory(data);
foreach (var seed in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
    if (!File.Exists(Path.Combine(data, Path.GetFileName(seed))))
        File.Copy(seed, Path.Combine(data, Path.GetFileName(seed)));

var stores = StoreFolder.Root;
var cardsFile = Path.Combine(stores, "firebase", "spots-realtime-db.example", "virtualcards.json");
var gate = new object();
var indented = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

JsonNode Read(string file) => File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;

// Written whole and then moved into place, so a reader never sees half a file.
void Write(string file, JsonNode node)
{
    Directory.CreateDirectory(Path.GetDirectoryName(file));
    File.WriteAllText(file + ".tmp", node.ToJsonString(indented));
    File.Move(file + ".tmp", file, true);
}

string FileOf(string name) => Path.Combine(data, name + ".json");
JsonArray Users() => Read(FileOf("users")).AsArray();
bool Same(JsonNode node, string text) => string.Equals((string)node, text, StringComparison.OrdinalIgnoreCase);
IResult Fail(string error) => Results.Json(new { Success = false, Error = error, IsCustomError = true });
IResult Token(string userId) => Results.Json(new { Success = true, UserId = userId, TokenId = Guid.NewGuid().ToString("N"), TokenIdExpiresIn = 3600 });

void Append(string name, JsonNode item)
{
    lock (gate)
    {
        var list = Read(FileOf(name)) as JsonArray ?? new JsonArray();
        list.Add(item);
        Write(FileOf(name), list);
    }
}

JsonNode Assigner(string username, string password, string provider) => Read(FileOf("assigners")).AsArray()
    .FirstOrDefault(a => (string)a["username"] == username && (string)a["password"] == password && a["providers"].AsArray().Any(p => (string)p == provider));

// The account behind the Authorization header: a card user (Basic email:password, or the header
// "GoogleIdToken <token>") or a points assigner (Basic providerId:username:password).
(JsonNode User, JsonNode Assigner, string Provider) Caller(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    if (header.StartsWith("GoogleIdToken "))
        return (Users().FirstOrDefault(u => (string)u["googleidtoken"] == header[14..]), null, null);
    if (!header.StartsWith("Basic "))
        return default;
    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..]));
    var parts = pair.Split(':', 3);
    var assigner = parts.Length == 3 ? Assigner(parts[1], parts[2], parts[0]) : null;
    return (Users().FirstOrDefault(u => Same(u["email"], parts[0]) && (string)u["password"] == pair[(parts[0].Length + 1)..]), assigner, parts[0]);
}

JsonObject Points(JsonNode card) => card["pointsbyprovider"] as JsonObject ?? (JsonObject)(card["pointsbyprovider"] = new JsonObject());

IResult OnCard(string cardId, Func<JsonNode, IResult> change)
{
    lock (gate)
    {
        var cards = Read(cardsFile) as JsonObject ?? new JsonObject();
        var card = cards[cardId ?? ""];
        if (card == null)
            return Fail("There is no card " + cardId + ".");
        if ((bool?)card["isdisable"] == true)
            return Fail("This card is disabled.");
        var result = change(card);
        Write(cardsFile, cards);
        return result;
    }
}

IResult OnOwnCard(HttpRequest request, string cardId, Func<JsonNode, IResult> change) =>
    (string)Caller(request).User?["id"] == cardId ? OnCard(cardId, change) : Fail("Wrong email or password.");

IResult Assign(string cardId, JsonNode assignment) => OnCard(cardId, card =>
{
    var provider = (string)assignment["ProviderId"];
    var points = Points(card)[provider] ??= new JsonObject { ["provider"] = provider, ["count"] = 0 };
    var old = (int)points["count"];
    points["count"] = old + (int)assignment["PointsAssigned"];
    return Results.Json(new { Success = true, CardUser = (string)card["user"]?["name"], OldPointsCount = old, NewPointsCount = (int)points["count"] });
});

// The seed cards that the card database lacks are put into it.
lock (gate)
{
    var cards = Read(cardsFile) as JsonObject ?? new JsonObject();
    var missing = Read(FileOf("virtualcards")).AsObject().Where(c => !cards.ContainsKey(c.Key)).ToList();
    foreach (var card in missing)
        cards[card.Key] = card.Value.DeepClone();
    if (missing.Any())
        Write(cardsFile, cards);
}

// Card login (email and password, or Google token), password recovery, and the app's own login
// for the recognition service (only the provider is sent). A Google account without a user
// logs in as itself and so finds no card.
app.MapPost("/login", (LoginItem item) =>
{
    if (string.IsNullOrEmpty(item.Email) && string.IsNullOrEmpty(item.GoogleIdToken))
        return Token(null);
    if (!string.IsNullOrEmpty(item.GoogleIdToken))
        return Token((string)Users().FirstOrDefault(u => (string)u["googleidtoken"] == item.GoogleIdToken)?["id"] ?? item.GoogleIdToken);
    var user = Users().FirstOrDefault(u => Same(u["email"], item.Email));
    if (item.PasswordRecovery)
        return user == null ? Fail("There is no account for this email.") : Results.Json(new { Success = true });
    if (user == null || (string)user["password"] != item.Password)
        return Fail("Wrong email or password.");
    if ((bool?)user["emailverified"] == false)
        return Results.Json(new { Success = false, IsEmailNotVerified = true });
    return Token((string)user["id"]);
});

// Sign-up: a user and an empty card.
app.MapPost("/virtualcard", (VirtualCardItem item) =>
{
    lock (gate)
    {
        var users = Users();
        if (users.Any(u => Same(u["email"], item.Email)))
            return Fail("There is already a card for this email.");
        var id = Guid.NewGuid().ToString("N");
        users.Add(new JsonObject { ["id"] = id, ["email"] = item.Email, ["password"] = item.Password, ["googleidtoken"] = item.GoogleIdToken, ["name"] = item.Name });
        Write(FileOf("users"), users);
        var card = new JsonObject { ["id"] = id, ["barcode"] = id, ["user"] = new JsonObject { ["name"] = item.Name, ["email"] = item.Email }, ["pointsbyprovider"] = new JsonObject() };
        var cards = Read(cardsFile) as JsonObject ?? new JsonObject();
        cards[id] = card;
        Write(cardsFile, cards);
        return Results.Json(new { Success = true, VirtualCard = card });
    }
});

app.MapPost("/virtualcard/addpointsprovider", (HttpRequest request, CardProviderItem item) => OnOwnCard(request, item.CardId, card =>
{
    Points(card)[item.ProviderId] ??= new JsonObject { ["provider"] = item.ProviderId, ["count"] = 0 };
    return Results.Json(new { Success = true, IsRefreshNeeded = true });
}));

app.MapPost("/virtualcard/removepointsprovider", (HttpRequest request, CardProviderItem item) => OnOwnCard(request, item.CardId, card =>
{
    Points(card).Remove(item.ProviderId);
    return Results.Json(new { Success = true, IsRefreshNeeded = true });
}));

// Redeeming takes all the card's points of the provider.
app.MapPost("/virtualcard/redeem", (HttpRequest request, CardProviderItem item) => OnOwnCard(request, item.CardId, card =>
{
    var points = Points(card)[item.ProviderId];
    var count = (int?)points?["count"] ?? 0;
    if (count == 0)
        return Fail("There are no points to redeem.");
    points["count"] = 0;
    return Results.Json(new { Success = true, IsRefreshNeeded = true, Message = count + " points redeemed." });
}));

app.MapPost("/assigner/pointsassignerlogin", (AssignerLoginItem item) =>
{
    var assigner = Assigner(item.UserName, item.Password, item.ProviderId);
    return assigner == null
        ? Fail("Wrong user name or password for this provider.")
        : Results.Json(new { Success = true, VirtualCardPointsAssigner = new { UserName = (string)assigner["username"], Name = (string)assigner["name"], item.ProviderId, IsDisable = (bool?)assigner["isdisable"] } });
});

app.MapPost("/assigner/pointsassignment", (HttpRequest request, JsonObject item) =>
{
    var assignment = item["PointsAssignmentEventItem"];
    var caller = Caller(request);
    return caller.Assigner == null || caller.Provider != (string)assignment?["ProviderId"]
        ? Fail("Wrong user name or password for this provider.")
        : Assign((string)item["CardId"], assignment);
});

// Incident alerts are stored (without the photo). Credentials, when sent, must be a card user's.
app.MapPost("/incidentalert", (HttpRequest request, JsonObject item) =>
{
    if (request.Headers.Authorization.Count > 0 && Caller(request).User == null)
        return Fail("Wrong email or password.");
    item.Remove("Photo");
    Append("incidents", item);
    return Results.Json(new { Success = true, Message = "Thank you: the incident has been reported." });
});

// Verifications are stored (without the photo); one that carries a points assignment credits
// the sender's card, or the assigned card when an assigner sends it.
app.MapPost("/verification", (HttpRequest request, JsonObject item) =>
{
    var caller = Caller(request);
    if (caller.User == null && caller.Assigner == null)
        return Fail("Wrong credentials.");
    var assignment = item["VirtualCardPointsAssignmentItem"];
    item.Remove("Photo");
    Append("verifications", item);
    return assignment == null
        ? Results.Json(new { Success = true, Message = "Verification received." })
        : Assign((string)item["CardId"] ?? (string)assignment["CardId"], assignment["PointsAssignmentEventItem"]);
});

// Word by word from Spanish, through the target language's table; unknown words stay.
app.MapPost("/translate", (TranslationItem item) =>
{
    var words = Read(FileOf("translations"))[item.To ?? ""];
    var text = Regex.Replace(item.InputText ?? "", @"\w+", m => (string)words?[m.Value.ToLowerInvariant()] ?? m.Value);
    return Results.Json(new { Success = true, SourceText = item.InputText, TranslatedText = text, DetectedLanguage = "es" });
});

// The picture's tags come from the table, by its SHA-256 (hex) or else its file name; the hash
// names the picture in the answer.
app.MapPost("/imagerecognition", (RecognitionItem item) =>
{
    var hash = Convert.ToHexStringLower(SHA256.HashData((item.Image ?? []).Select(b => (byte)b).ToArray()));
    var table = Read(FileOf("recognition"));
    var tags = table["pictures"][hash] ?? table["pictures"][item.ImageName ?? ""];
    return Results.Json(new { Success = true, Image = hash, ConfidenceThreshold = (double)table["confidencethreshold"], Categories = tags ?? new JsonArray() });
});

app.MapPut("/imagerecognition", (JsonObject result) =>
{
    Append("corrections", new JsonObject { ["image"] = result["Image"]?.DeepClone(), ["imagename"] = result["ImageRecognitionItem"]?["ImageName"]?.DeepClone(), ["categories"] = result["Categories"]?.DeepClone(), ["correction"] = result["Correction"]?.DeepClone() });
    return Results.Json(new { Success = true });
});

// The files the app downloads with a plain HttpClient (LocalSettings' OBRALOR_RESOURCES).
var contentTypes = new FileExtensionContentTypeProvider();
app.MapGet("/resources/{**path}", (string path) =>
{
    var file = Path.Combine(stores, "resources", path);
    if (!File.Exists(file))
        return Results.NotFound();
    contentTypes.TryGetContentType(file, out var type);
    return Results.File(file, type ?? "application/octet-stream");
});

app.Run();

record LoginItem(string Email, string Password, string GoogleIdToken, bool PasswordRecovery);
record VirtualCardItem(string Name, string Email, string Password, string GoogleIdToken);
record CardProviderItem(string CardId, string ProviderId);
record AssignerLoginItem(string UserName, string Password, string ProviderId);
record TranslationItem(string InputText, string To);
record RecognitionItem(int[] Image, string ImageName);
