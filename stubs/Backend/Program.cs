// Replaces the QuariDex web service: the "quaridex/..." API that OnlineDataStore (src/XamarinWrapperClasses.cs) calls.
// It also answers the outside calls the app makes that can't be had here: the Dropbox file storage (for the
// Dropbox.Api stand-in in stubs/Libraries), the YouTube Data API videos call (YoutubeViewModel) and the Facebook
// Graph feed post (OnlineDataStore.PostToFacebook).
// Data is kept in memory, loaded at start from seed.json beside this program (dates there are day offsets from today).
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Exceptions;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;

// Outside calls answered here accept requests the real services would refuse. YouTube's key and
// part parameters are ignored, any non-empty Graph token is taken, and Dropbox paths are plain
// dictionary keys with no account behind them.
var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var db = Db.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var gate = new SemaphoreSlim(1);
string[] trainerRoles = { "Director", "Admin", "Business" };

// One request at a time (the data is plain lists); every quaridex/ URI but the two below needs a token issued here.
app.Use(async (ctx, next) =>
{
    await gate.WaitAsync();
    try
    {
        var path = ctx.Request.Path;
        if (path.StartsWithSegments("/quaridex") && !path.StartsWithSegments("/quaridex/auth/token")
            && !path.StartsWithSegments("/quaridex/account/forgotpassword"))
        {
            string header = ctx.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ") || !db.Tokens.TryGetValue(header[7..].Trim(), out var token)
                || token.Expiration < DateTime.Now)
            {
                ctx.Response.StatusCode = 401;
                return;
            }
            ctx.Items["user"] = token.User;
        }
        await next();
    }
    catch (ParseException e)
    {
        ctx.Response.StatusCode = 400;
        await ctx.Response.WriteAsJsonAsync(new { error = e.Message });
    }
    finally
    {
        gate.Release();
    }
});

User Me(HttpContext h) => (User)h.Items["user"];
bool IsTrainer(User u) => trainerRoles.Contains(u.Role);
IResult Trainer(HttpContext h, Func<User, IResult> f) => IsTrainer(Me(h)) ? f(Me(h)) : Results.StatusCode(403);
// A participant that is not deleted and that the caller may see: a trainer any, a challenger only their own.
Rec Find(HttpContext h, int id)
{
    var r = db.Participants.FirstOrDefault(x => x.Id == id && !x.IsDeleted);
    return r != null && (IsTrainer(Me(h)) || r.UserId == Me(h).Id) ? r : null;
}

var q = app.MapGroup("/quaridex");

q.MapPost("/auth/token", (Credentials c) =>
{
    var u = db.Users.FirstOrDefault(x => !string.IsNullOrEmpty(c.Username) && x.Password == c.Password
        && (Same(x.Username, c.Username) || Same(x.Email, c.Username)));
    if (u == null)
        return Results.Unauthorized();
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    var expiration = DateTime.Now.AddDays(7);
    db.Tokens[token] = (u, expiration);
    var p = u.Role == "Challenger" ? db.Current(u.Id) : null;
    return Results.Ok(new { Token = token, Expiration = expiration, u.Role, u.Email, UserId = u.Id, ParticipantId = p?.Id.ToString() });
});

#region Participants
q.MapGet("/participants", (HttpContext h) => Trainer(h, u =>
{
    var visible = db.Participants.Where(r => !r.IsDeleted && u.LocationIds.Contains(r.LocationId)).AsQueryable();
    var (items, options) = Page(visible, h.Request.Query, "CreatedDate Descending");
    return Results.Ok(new { Participants = items.Select(db.View), PageOptions = options });
}));

q.MapGet("/participants/{id:int}", (HttpContext h, int id) =>
    Find(h, id) is Rec r ? Results.Ok(db.View(r)) : Results.NotFound());

q.MapGet("/participants/{id:int}/attendance", (HttpContext h, int id) =>
    Find(h, id) is Rec r ? Results.Ok(r.CheckIns.Where(c => c.ChallengeId == r.ChallengeId).OrderBy(c => c.CheckInDate)) : Results.NotFound());

q.MapPost("/participants/{id:int}/checkin", (HttpContext h, int id) =>
{
    if (Find(h, id) is not Rec r)
        return Results.NotFound();
    var now = DateTime.Now;
    var checkIn = new CheckIn { ChallengeId = r.ChallengeId, CheckInDate = now, Day = now.DayOfWeek.ToString(), WeekNumber = Math.Max(1, r.Challenge.WeekOf(now)) };
    r.CheckIns.Add(checkIn);
    return Results.Ok(checkIn);
});

q.MapGet("/participants/{id:int}/statistics", (HttpContext h, int id) =>
    Find(h, id) is Rec r ? Results.Ok(r.WeighIns.Where(w => w.ChallengeId == r.ChallengeId).OrderBy(w => w.Week).Select(Metric)) : Results.NotFound());

q.MapPost("/participants/{id:int}/weighIn", (HttpContext h, int id, WeighInForm f) => Trainer(h, u =>
{
    if (Find(h, id) is not Rec r)
        return Results.NotFound();
    var errors = new Errors();
    errors.Check(f.Weight > 0, "Weight", "Enter a weight above 0.");
    errors.Check(f.BodyFatPercentage >= 0 && f.BodyFatPercentage < 100, "BodyFatPercentage", "Enter a body fat percentage from 0 to 99.");
    errors.Check(string.IsNullOrWhiteSpace(f.ChallengeOption) || db.ChallengeOptions.Any(o => o.Label == f.ChallengeOption),
        "ChallengeOption", "Choose one of the challenge options.");
    if (errors.Any())
        return Results.BadRequest(errors);
    var week = Math.Max(1, r.Challenge.WeekNo);
    r.WeighIns.RemoveAll(w => w.ChallengeId == r.ChallengeId && w.Week == week);
    var weighIn = new WeighIn { ChallengeId = r.ChallengeId, Week = week, Weight = f.Weight, BodyFatPercentage = f.BodyFatPercentage };
    r.WeighIns.Add(weighIn);
    if (r.InitialWeight == 0)
        r.InitialWeight = f.Weight;
    r.LastWeight = f.Weight;
    r.WeekNoLastWeighed = week;
    r.IsWeighedOut = f.WeighOut;
    if (!string.IsNullOrWhiteSpace(f.ChallengeOption))
        r.ChallengeOption = f.ChallengeOption;
    return Results.Ok(Metric(weighIn));
}));

q.MapPost("/participants/new", (HttpContext h, ChallengerForm f) => Trainer(h, me =>
{
    var errors = new Errors();
    errors.Required(f.FirstName, "FirstName", "First Name");
    errors.Required(f.LastName, "LastName", "Last Name");
    if (errors.Email(f.Email))
        errors.Check(!db.Users.Any(u => Same(u.Email, f.Email)), "Email", $"Email '{f.Email}' is already taken.");
    if (!string.IsNullOrWhiteSpace(f.Username))
        errors.Check(!db.Users.Any(u => Same(u.Username, f.Username) || Same(u.Email, f.Username)), "Username", $"Username '{f.Username}' is already taken.");
    errors.Password(f.Password, f.ConfirmPassword);
    errors.Required(f.Gender, "Gender", "Gender");
    errors.Check(f.BirthDate.HasValue && f.BirthDate < DateTime.Today, "BirthDate", "Enter a valid birth date.");
    if (errors.Check(db.Locations.Any(l => l.LocationId == f.LocationId), "LocationId", "Choose a location."))
        errors.Check(db.Challenges.Any(c => c.Id == f.ChallengeId && c.LocationId == f.LocationId), "ChallengeId", "Choose a challenge held at this location.");
    if (errors.Any())
        return Results.BadRequest(errors);

    var user = new User
    {
        Id = Guid.NewGuid().ToString(), Username = string.IsNullOrWhiteSpace(f.Username) ? f.Email : f.Username.Trim(), Password = f.Password,
        Role = "Challenger", FirstName = f.FirstName.Trim(), LastName = f.LastName.Trim(), Email = f.Email.Trim(), Gender = f.Gender,
        BirthDate = f.BirthDate.Value.Date, CreatedDate = DateTime.Now, LocationIds = new int[0],
        RegistrationCode = db.Registrations.LastOrDefault(x => Same(x.Email, f.Email))?.RegistrationCode
    };
    db.Users.Add(user);
    var r = new Rec { Id = db.Participants.Max(x => x.Id) + 1, UserId = user.Id, ChallengeId = f.ChallengeId, CreatedDate = DateTime.Now };
    db.Participants.Add(r);
    db.Link();
    return Results.Ok(db.View(r));
}));

q.MapPost("/participants/{id:int}/rollover/{challengeId:int}", (HttpContext h, int id, int challengeId) => Trainer(h, u =>
{
    var challenge = db.Challenges.FirstOrDefault(c => c.Id == challengeId);
    if (Find(h, id) is not Rec r || challenge == null)
        return Results.NotFound();
    if (challengeId == r.ChallengeId)
        return Results.BadRequest(new Errors { ["ChallengeId"] = new[] { "The participant is already in this challenge." } });
    r.PreviousChallengeId = r.ChallengeId;
    r.ChallengeId = challengeId;
    r.Challenge = challenge;
    r.WeekNoLastWeighed = 0;
    r.IsWeighedOut = false;
    r.IsDropped = false;
    r.ChallengeOption = null;
    return Results.Ok(db.View(r));
}));

q.MapPost("/participants/{id:int}/drop", (HttpContext h, int id, [FromBody] string comment) => Trainer(h, u =>
{
    if (Find(h, id) is not Rec r)
        return Results.NotFound();
    r.IsDropped = true;
    r.DropComment = comment;
    return Results.Ok(db.View(r));
}));

q.MapPost("/participants/{id:int}/delete", (HttpContext h, int id) => Trainer(h, u =>
{
    if (Find(h, id) is not Rec r)
        return Results.NotFound();
    r.IsDeleted = true;
    return Results.Ok();
}));
#endregion

#region Registrations
q.MapGet("/director/registrations", (HttpContext h) => Trainer(h, u =>
{
    var (items, options) = Page(db.Registrations.Where(x => u.LocationIds.Contains(x.LocationId)).AsQueryable(), h.Request.Query, "CreatedDate Descending");
    return Results.Ok(new { Registrations = items.Select(x => new { x.Email, x.RegistrationCode }), PageOptions = options });
}));

q.MapPost("/director/registrations/add", (HttpContext h, RegistrationForm f) => Trainer(h, u =>
{
    var errors = new Errors();
    errors.Email(f.Email);
    var location = db.Locations.FirstOrDefault(l => l.LocationId == f.LocationId && u.LocationIds.Contains(l.LocationId));
    if (errors.Check(location != null, "LocationId", "Choose one of your locations.") && errors.Check(f.ChallengeId.HasValue, "TypeId", "Choose a challenge."))
        errors.Check(db.Challenges.Any(c => c.Id == f.ChallengeId && c.LocationId == f.LocationId), "TypeId", "Choose a challenge held at this location.");
    if (errors.Any())
        return Results.BadRequest(errors);
    var reg = new Reg
    {
        Id = db.Registrations.Select(x => x.Id).DefaultIfEmpty().Max() + 1, Email = f.Email.Trim(), LocationId = location.LocationId,
        ChallengeId = f.ChallengeId.Value, UserId = u.Id, User = u, CreatedDate = DateTime.Now, RegistrationCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4))
    };
    db.Registrations.Add(reg);
    return Results.Ok(new { reg.Email, reg.UserId, location.LocationName, reg.ChallengeId, reg.LocationId, reg.RegistrationCode });
}));
#endregion

#region Account
q.MapPost("/account/forgotpassword", (EmailForm f) =>
{
    var errors = new Errors();
    if (errors.Email(f.Email))
        errors.Check(db.Users.Any(u => Same(u.Email, f.Email)), "Email", "No account uses this email address.");
    if (errors.Any())
        return Results.BadRequest(errors);
    db.Resets.Add((f.Email.Trim(), DateTime.Now));
    return Results.Ok();
});

q.MapPost("/account/changePassword", (HttpContext h, PasswordForm f) =>
{
    var me = Me(h);
    var user = string.IsNullOrEmpty(f.UserId) ? me : db.Users.FirstOrDefault(u => u.Id == f.UserId);
    var errors = new Errors();
    if (errors.Check(user != null, "UserId", "User not found."))
        errors.Check(user == me || IsTrainer(me), "UserId", "You can only change your own password.");
    errors.Password(f.Password, f.ConfirmPassword);
    if (errors.Any())
        return Results.BadRequest(errors);
    user.Password = f.Password;
    return Results.Ok();
});

q.MapGet("/admin/users/{userId}", (HttpContext h, string userId) =>
{
    var u = db.Users.FirstOrDefault(x => x.Id == userId);
    if (u == null || (u != Me(h) && !IsTrainer(Me(h))))
        return Results.NotFound();
    var locationIds = IsTrainer(u) ? u.LocationIds : db.Participants.Where(r => r.UserId == u.Id && !r.IsDeleted).Select(r => r.LocationId).Distinct().ToArray();
    return Results.Ok(new { u.FirstName, u.LastName, u.Email, u.Id, u.Username, u.Gender, u.BirthDate, u.PrefLocationId, LocationIds = locationIds, u.Role });
});

q.MapPost("/admin/users/{userId}/basic", (HttpContext h, string userId, UserForm f) =>
{
    var u = db.Users.FirstOrDefault(x => x.Id == userId);
    if (u == null || (u != Me(h) && !IsTrainer(Me(h))))
        return Results.NotFound();
    var errors = new Errors();
    errors.Required(f.FirstName, "FirstName", "First Name");
    errors.Required(f.LastName, "LastName", "Last Name");
    if (errors.Email(f.Email))
        errors.Check(!db.Users.Any(x => x != u && Same(x.Email, f.Email)), "Email", $"Email '{f.Email}' is already taken.");
    errors.Required(f.Gender, "Gender", "Gender");
    errors.Check(f.BirthDate.HasValue && f.BirthDate < DateTime.Today, "BirthDate", "Enter a valid birth date.");
    if (IsTrainer(u))
        errors.Check(u.LocationIds.Contains(f.PreferredLocation), "PreferredLocation", "Choose one of your locations.");
    if (errors.Any())
        return Results.BadRequest(errors);
    u.FirstName = f.FirstName.Trim();
    u.LastName = f.LastName.Trim();
    u.Email = f.Email.Trim();
    u.Gender = f.Gender;
    u.BirthDate = f.BirthDate.Value.Date;
    if (IsTrainer(u))
        u.PrefLocationId = f.PreferredLocation;
    return Results.Ok();
});
#endregion

#region Schedules, locations, drop downs, videos
q.MapGet("/schedules", (HttpContext h, string baseDate) =>
{
    var from = DateTime.Today;
    if (!string.IsNullOrEmpty(baseDate) && !DateTime.TryParseExact(baseDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
        return Results.BadRequest(new Errors { ["baseDate"] = new[] { "Give the date as MM/dd/yyyy." } });
    var (items, _) = Page(db.Schedules.Where(s => s.ScheduleDate >= from.Date).AsQueryable(), h.Request.Query, "ScheduleDate");
    return Results.Ok(items.Select(s => new { s.ScheduleDate, s.Timeframe }));
});

q.MapGet("/locations", () => db.Locations);
q.MapGet("/types/Challenge", () => db.ChallengeTypes);
q.MapGet("/types/ChallengeOptions", () => db.ChallengeOptions);
q.MapGet("/challenges/bylocation/{locationId:int}", (int locationId) => db.Challenges.Where(c => c.LocationId == locationId)
    .OrderByDescending(c => c.StartDate).Select(c => new DropDown { Label = $"{c.TypeName} {c.StartDate:MM/dd/yyyy}", Value = c.Id }));
q.MapGet("/youtubevideoids/{challengeId:int}", (int challengeId) =>
    db.Challenges.FirstOrDefault(c => c.Id == challengeId) is Challenge c ? Results.Ok(c.VideoIds) : Results.NotFound());
#endregion

#region Outside services: YouTube Data API, Graph feed, Dropbox storage
// The YouTube Data API requires a part parameter and an API key, and returns only the parts asked
// for. This stub ignores both and always returns snippet and statistics. Statistics hold only
// viewCount, and each thumbnail has a url but no width or height.
app.MapGet("/youtube/v3/videos", (string id) => new
{
    kind = "youtube#videoListResponse",
    items = (id ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => db.Videos.FirstOrDefault(x => x.Id == v)).Where(v => v != null).Select(v => new
    {
        kind = "youtube#video",
        id = v.Id,
        snippet = new
        {
            title = v.Title,
            description = v.Description,
            thumbnails = new { @default = Thumb(v.Id, "default"), medium = Thumb(v.Id, "mqdefault"), high = Thumb(v.Id, "hqdefault") }
        },
        statistics = new { viewCount = v.Views.ToString() }
    })
});

// Graph checks that the access token is valid and returns a post id built from the user and post
// ids. This stub accepts any non-empty string as the token, stores place as given and numbers the
// posts 1, 2, 3.
app.MapPost("/v2.9/me/feed", (string access_token, FeedForm f) =>
{
    if (string.IsNullOrWhiteSpace(access_token))
        return Results.BadRequest(new { error = new { message = "An active access token must be used to query information about the current user.", type = "OAuthException", code = 2500 } });
    var post = new FeedPost { id = $"{db.FeedPosts.Count + 1}", access_token = access_token, place = f?.place, created_time = DateTime.Now };
    db.FeedPosts.Add(post);
    return Results.Ok(new { post.id });
});
// The posts made with a token, as Graph lists a user's feed; lets a test see what the check-in posted.
app.MapGet("/v2.9/me/feed", (string access_token) =>
    new { data = db.FeedPosts.Where(p => p.access_token == access_token).Select(p => new { p.id, p.place, p.created_time }) });

var dropbox = app.MapGroup("/dropbox");
// Dropbox treats paths without regard to case and, in its default add mode, does not overwrite an
// existing file. Here the path is a case-sensitive key, and a later upload to the same path always
// replaces the bytes.
dropbox.MapPost("/upload", async (HttpRequest req, string path) =>
{
    db.Files[path] = await Body(req);
    return Results.Ok(new { path, size = db.Files[path].Length });
});
// Dropbox upload sessions expire. These sessions stay in memory until they are finished or the
// process stops.
dropbox.MapPost("/session/start", async (HttpRequest req) =>
{
    var sessionId = Guid.NewGuid().ToString("N");
    db.Sessions[sessionId] = new MemoryStream();
    db.Sessions[sessionId].Write(await Body(req));
    return Results.Ok(new { sessionId });
});
dropbox.MapPost("/session/append", async (HttpRequest req, string sessionId, long offset) =>
{
    if (!db.Sessions.TryGetValue(sessionId, out var s))
        return Results.NotFound(new { error = "not_found" });
    if (offset != s.Length)
        return Results.BadRequest(new { error = "incorrect_offset", correct_offset = s.Length });
    s.Write(await Body(req));
    return Results.Ok();
});
dropbox.MapPost("/session/finish", async (HttpRequest req, string sessionId, long offset, string path) =>
{
    if (!db.Sessions.TryGetValue(sessionId, out var s))
        return Results.NotFound(new { error = "not_found" });
    if (offset != s.Length)
        return Results.BadRequest(new { error = "incorrect_offset", correct_offset = s.Length });
    s.Write(await Body(req));
    db.Sessions.Remove(sessionId);
    db.Files[path] = s.ToArray();
    return Results.Ok(new { path, size = s.Length });
});
// Dropbox temporary links expire after four hours. This link points back at this process and works
// for as long as the process runs.
dropbox.MapGet("/link", (HttpRequest req, string path) => db.Files.ContainsKey(path)
    ? Results.Ok(new { link = $"{req.Scheme}://{req.Host}{req.PathBase}/dropbox/content?path={Uri.EscapeDataString(path)}" })
    : Results.NotFound(new { error = "not_found" }));
// Only names ending in .jpg or .jpeg are served as image/jpeg. Every other file is served as
// application/octet-stream.
dropbox.MapGet("/content", (string path) => db.Files.TryGetValue(path, out var b)
    ? Results.File(b, Regex.IsMatch(path, @"\.jpe?g$", RegexOptions.IgnoreCase) ? "image/jpeg" : "application/octet-stream")
    : Results.NotFound(new { error = "not_found" }));
// Dropbox scales a thumbnail to the size and format requested. This returns the stored bytes
// unchanged and labels them image/jpeg, whatever they contain.
dropbox.MapGet("/thumbnail", (string path) => db.Files.TryGetValue(path, out var b) ? Results.File(b, "image/jpeg") : Results.NotFound(new { error = "not_found" }));
#endregion

app.Run();

static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
static object Thumb(string id, string name) => new { url = $"https://i.ytimg.com/vi/{id}/{name}.jpg" };
static object Metric(WeighIn w) => new { Week = $"Week {w.Week}", w.Weight, w.BodyFatPercentage };

static async Task<byte[]> Body(HttpRequest req)
{
    var ms = new MemoryStream();
    await req.Body.CopyToAsync(ms);
    return ms.ToArray();
}

// Applies SearchQuery and SortQuery (Dynamic LINQ) and the zero-based page; answers the page and the PageOptions.
static (List<T>, object) Page<T>(IQueryable<T> query, IQueryCollection p, string defaultSort)
{
    string search = p["SearchQuery"], sort = p["SortQuery"];
    int.TryParse(p["PageNumber"], out var page);
    if (!int.TryParse(p["ItemsPerPage"], out var size) || size <= 0)
        size = 10;
    bool.TryParse(p["All"], out var all);
    if (!string.IsNullOrWhiteSpace(search))
        query = query.Where(Literals(search));
    query = query.OrderBy((string.IsNullOrWhiteSpace(sort) ? defaultSort : Literals(sort)) + ", Id");
    var total = query.Count();
    var items = query.Skip(Math.Max(0, page) * size).Take(size).ToList();
    return (items, new { PageNumber = page, ItemsPerPage = size, TotalItems = total, SearchQuery = search, SortQuery = sort, All = all });
}

// PageOptions.EscapeLiteral doubles a quote inside a string literal ("Ann""e"), which Dynamic LINQ does not read as
// one quote: inside literals "" becomes \" and a backslash becomes \\ before parsing.
static string Literals(string s)
{
    var sb = new StringBuilder();
    var inside = false;
    for (var i = 0; i < s.Length; i++)
    {
        var c = s[i];
        if (!inside)
        {
            inside = c == '"';
            sb.Append(c);
        }
        else if (c == '\\')
            sb.Append(@"\\");
        else if (c == '"' && i + 1 < s.Length && s[i + 1] == '"')
        {
            sb.Append("\\\"");
            i++;
        }
        else
        {
            inside = c != '"';
            sb.Append(c);
        }
    }
    return sb.ToString();
}

// Validation messages, one string[] per field, as the app's *Errors classes read them.
class Errors : Dictionary<string, string[]>
{
    public bool Check(bool ok, string field, string message)
    {
        if (!ok)
            this[field] = (TryGetValue(field, out var messages) ? messages : new string[0]).Append(message).ToArray();
        return ok;
    }

    public bool Required(string value, string field, string name) => Check(!string.IsNullOrWhiteSpace(value), field, $"The {name} field is required.");

    public bool Email(string value) => Required(value, "Email", "Email")
        && Check(Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), "Email", "The Email field is not a valid e-mail address.");

    // Six characters or more, typed the same twice.
    public void Password(string password, string confirmPassword)
    {
        if (Required(password, "Password", "Password"))
            Check(password.Length >= 6, "Password", "The Password must be at least 6 characters long.");
        Check(password == confirmPassword, "ConfirmPassword", "The password and confirmation password do not match.");
    }
}

class Db
{
    public List<Location> Locations { get; set; }
    public List<DropDown> ChallengeTypes { get; set; }
    public List<DropDown> ChallengeOptions { get; set; }
    public List<Challenge> Challenges { get; set; }
    public List<User> Users { get; set; }
    public List<Rec> Participants { get; set; }
    public List<Reg> Registrations { get; set; }
    public List<WeeklyClass> Schedule { get; set; }
    public List<Video> Videos { get; set; }

    // Kept only while running.
    public List<Slot> Schedules = new();
    public Dictionary<string, (User User, DateTime Expiration)> Tokens = new();
    public List<(string Email, DateTime Date)> Resets = new();
    public List<FeedPost> FeedPosts = new();
    public Dictionary<string, byte[]> Files = new();
    public Dictionary<string, MemoryStream> Sessions = new();

    public static Db Load(string file)
    {
        var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        var today = DateTime.Today;
        foreach (var c in db.Challenges)
        {
            c.StartDate = today.AddDays(c.StartOffsetDays);
            c.TypeName = db.ChallengeTypes.First(t => t.Value == c.TypeId).Label;
        }
        db.Users.ForEach(u => u.CreatedDate = today.AddDays(u.CreatedOffsetDays));
        db.Registrations.ForEach(r => r.CreatedDate = today.AddDays(r.CreatedOffsetDays));
        db.Link();
        foreach (var r in db.Participants)
        {
            r.CreatedDate = today.AddDays(r.CreatedOffsetDays);
            r.WeighIns.ForEach(w => w.ChallengeId = r.ChallengeId);
            var weighIns = r.WeighIns.OrderBy(w => w.Week).ToList();
            if (weighIns.Count > 0)
            {
                r.InitialWeight = weighIns[0].Weight;
                r.LastWeight = weighIns[^1].Weight;
                r.WeekNoLastWeighed = weighIns[^1].Week;
            }
            r.CheckIns = r.CheckInOffsets.Select(o => today.AddDays(o).AddHours(6.5)).Select(d => new CheckIn
                { ChallengeId = r.ChallengeId, CheckInDate = d, Day = d.DayOfWeek.ToString(), WeekNumber = Math.Max(1, r.Challenge.WeekOf(d)) }).ToList();
        }
        // Each location's weekly classes, from the Monday of last week to six weeks ahead.
        var monday = today.AddDays(-7 - ((int)today.DayOfWeek + 6) % 7);
        for (var d = monday; d < today.AddDays(42); d = d.AddDays(1))
            foreach (var w in db.Schedule.Where(w => w.Days.Contains(d.DayOfWeek.ToString())))
                db.Schedules.Add(new Slot { Id = db.Schedules.Count + 1, LocationId = w.LocationId, ScheduleDate = d, Timeframe = w.Timeframe });
        return db;
    }

    public void Link()
    {
        foreach (var r in Participants)
        {
            r.User = Users.First(u => u.Id == r.UserId);
            r.Challenge = Challenges.First(c => c.Id == r.ChallengeId);
        }
        foreach (var r in Registrations)
            r.User = Users.First(u => u.Id == r.UserId);
    }

    // A challenger's participant: the newest one that is not deleted.
    public Rec Current(string userId) => Participants.Where(r => r.UserId == userId && !r.IsDeleted).OrderByDescending(r => r.CreatedDate).FirstOrDefault();

    // The participant as the app's Participant class reads it.
    public object View(Rec r)
    {
        var u = r.User;
        var c = r.Challenge;
        return new
        {
            ParticipantsId = r.Id, r.UserId, ChallengerName = $"{u.FirstName} {u.LastName}", ChallengeType = c.TypeName, UserEmail = u.Email,
            UserGender = u.Gender, r.LocationId, UserBirthDate = u.BirthDate, UserRegistrationCode = u.RegistrationCode, r.ChallengeId,
            UserFirstName = u.FirstName, UserLastName = u.LastName, Locations.First(l => l.LocationId == c.LocationId).LocationName,
            r.ChallengeOption, ChallengeStartDate = c.StartDate, r.LastWeight, r.IsDropped, r.IsDeleted, r.InitialWeight, r.PreviousChallengeId,
            Status = r.IsDropped ? "Dropped" : r.IsWeighedOut ? "Weighed out" : r.WeekNoLastWeighed < c.WeekNo ? "Weigh-in due" : "Weighed in",
            StatusMessage = r.IsDropped ? r.DropComment : r.WeekNoLastWeighed == 0 ? "Not weighed in yet" : $"Last weighed in week {r.WeekNoLastWeighed}",
            WeekNumber = c.WeekNo, r.WeekNoLastWeighed, r.IsWeighedOut, Picture = $"/Users/profile_{u.Id}.jpg", UserCreatedDate = u.CreatedDate, r.GoalWeight
        };
    }
}

class Location
{
    public int LocationId { get; set; }
    public string LocationName { get; set; }
    public string FacebookId { get; set; }
}

class DropDown
{
    public string Label { get; set; }
    public int Value { get; set; }
}

class Challenge
{
    public int Id { get; set; }
    public int LocationId { get; set; }
    public int TypeId { get; set; }
    public int StartOffsetDays { get; set; }
    public List<string> VideoIds { get; set; } = new();
    public DateTime StartDate { get; set; }
    public string TypeName { get; set; }

    // Week 1 starts on the start date; 0 before it, and 6 (the last week) once the six weeks are over.
    public int WeekOf(DateTime d) => Math.Clamp((int)Math.Floor((d.Date - StartDate).TotalDays / 7) + 1, 0, 6);
    public int WeekNo => WeekOf(DateTime.Today);
}

class User
{
    public string Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Role { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Gender { get; set; }
    public DateTime BirthDate { get; set; }
    public int[] LocationIds { get; set; } = new int[0];
    public int PrefLocationId { get; set; }
    public string RegistrationCode { get; set; }
    public int CreatedOffsetDays { get; set; }
    public DateTime CreatedDate { get; set; }
}

// A participant record, as SearchQuery and SortQuery see it (User.LastName, Challenge.WeekNo, LocationId...).
class Rec
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public int ChallengeId { get; set; }
    public decimal GoalWeight { get; set; }
    public string ChallengeOption { get; set; }
    public bool IsWeighedOut { get; set; }
    public bool IsDropped { get; set; }
    public string DropComment { get; set; }
    public bool IsDeleted { get; set; }
    public int? PreviousChallengeId { get; set; }
    public int CreatedOffsetDays { get; set; }
    public List<WeighIn> WeighIns { get; set; } = new();
    public List<int> CheckInOffsets { get; set; } = new();
    public List<CheckIn> CheckIns { get; set; } = new();
    public DateTime CreatedDate { get; set; }
    public decimal InitialWeight { get; set; }
    public decimal LastWeight { get; set; }
    public int WeekNoLastWeighed { get; set; }
    public User User { get; set; }
    public Challenge Challenge { get; set; }
    public int LocationId => Challenge.LocationId;
}

class WeighIn
{
    public int ChallengeId { get; set; }
    public int Week { get; set; }
    public decimal Weight { get; set; }
    public decimal BodyFatPercentage { get; set; }
}

class CheckIn
{
    [System.Text.Json.Serialization.JsonIgnore]
    public int ChallengeId { get; set; }
    public DateTime CheckInDate { get; set; }
    public string Day { get; set; }
    public int WeekNumber { get; set; }
}

class Reg
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string RegistrationCode { get; set; }
    public int LocationId { get; set; }
    public int ChallengeId { get; set; }
    public string UserId { get; set; }
    public int CreatedOffsetDays { get; set; }
    public DateTime CreatedDate { get; set; }
    // The trainer who registered the email: the menu's name filters and sorts read User.
    public User User { get; set; }
}

class WeeklyClass
{
    public int LocationId { get; set; }
    public List<string> Days { get; set; }
    public string Timeframe { get; set; }
}

class Slot
{
    public int Id { get; set; }
    public int LocationId { get; set; }
    public DateTime ScheduleDate { get; set; }
    public string Timeframe { get; set; }
}

class Video
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public long Views { get; set; }
}

class FeedPost
{
    public string id { get; set; }
    public string access_token { get; set; }
    public string place { get; set; }
    public DateTime created_time { get; set; }
}

// Request bodies.
class Credentials { public string Username { get; set; } public string Password { get; set; } }
class EmailForm { public string Email { get; set; } }
class FeedForm { public string place { get; set; } }
class PasswordForm { public string Password { get; set; } public string ConfirmPassword { get; set; } public string UserId { get; set; } }

class WeighInForm
{
    public decimal Weight { get; set; }
    public bool WeighOut { get; set; }
    public string ChallengeOption { get; set; }
    public decimal BodyFatPercentage { get; set; }
}

class ChallengerForm
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string ConfirmPassword { get; set; }
    public string Username { get; set; }
    public DateTime? BirthDate { get; set; }
    public string Gender { get; set; }
    public int LocationId { get; set; }
    public int ChallengeId { get; set; }
}

class RegistrationForm
{
    public string Email { get; set; }
    public int? ChallengeId { get; set; }
    public string UserId { get; set; }
    public int? LocationId { get; set; }
}

class UserForm
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public DateTime? BirthDate { get; set; }
    public string Gender { get; set; }
    public int PreferredLocation { get; set; }
}
