// Stand-in for the services Requests.API calls over HTTP: identity/users (UsersService, sign-in), locations
// (LocationsService), messaging and chat (MessageService), notifications (NotificationService) and file storage
// (FileStorageService), with only the routes that the API's jobs reach. Answers are computed from data.json; what is
// posted is kept in memory and read back by GET /stub/posted/{kind}.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Npgsql;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(builder.Configuration["Jwt:Key"]));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = key, NameClaimType = "sub", RoleClaimType = "role"
    };
});
builder.Services.AddAuthorization();
var app = builder.Build();

var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip });
var posted = new ConcurrentDictionary<string, ConcurrentQueue<JsonNode>>();
void Keep(string kind, JsonNode item) => posted.GetOrAdd(kind, _ => new ConcurrentQueue<JsonNode>()).Enqueue(item.DeepClone());
IEnumerable<JsonNode> Posted(string kind) => posted.TryGetValue(kind, out var items) ? items : [];

// The identity service's table that RequestQueries joins. It is written once the API has made its database and
// schema, since EnsureCreated makes nothing in a database that already holds a table.
var writeDistGroups = Task.Run(async () =>
{
    for (; ; await Task.Delay(1000))
    {
        try
        {
            await using var db = new NpgsqlConnection(builder.Configuration.GetConnectionString("DefaultConnection"));
            await db.OpenAsync();
            if (await new NpgsqlCommand("SELECT to_regclass('requests.\"Requests\"') IS NULL", db).ExecuteScalarAsync() is true) continue;
            await new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS access; CREATE TABLE IF NOT EXISTS access.\"DistributionGroups\" (\"Id\" uuid PRIMARY KEY, \"Name\" text)", db).ExecuteNonQueryAsync();
            foreach (var g in data.DistributionGroups)
            {
                var cmd = new NpgsqlCommand("INSERT INTO access.\"DistributionGroups\" (\"Id\", \"Name\") VALUES (@id, @name) ON CONFLICT (\"Id\") DO UPDATE SET \"Name\" = EXCLUDED.\"Name\"", db);
                cmd.Parameters.AddWithValue("id", g.Id);
                cmd.Parameters.AddWithValue("name", g.Name);
                await cmd.ExecuteNonQueryAsync();
            }
            return;
        }
        catch (NpgsqlException)
        {
            // The API's database is not there yet.
        }
    }
});

// Locations
Location Loc(Guid id) => data.Locations.FirstOrDefault(l => l.Id == id);
LocationType TypeOf(Location l) => data.LocationTypes.First(t => t.Id == l.TypeId);
IEnumerable<Location> SelfAndAncestors(Guid id)
{
    for (var l = Loc(id); l != null; l = l.ParentId is Guid p ? Loc(p) : null) yield return l;
}
IEnumerable<Guid> Descendants(Guid id) => data.Locations.Where(l => l.ParentId == id).SelectMany(l => Descendants(l.Id).Prepend(l.Id));
List<Guid> Tree(IEnumerable<Guid> ids) => ids.SelectMany(i => Descendants(i).Prepend(i)).Distinct().ToList();
string LocString(Guid id) => string.Join(" > ", SelfAndAncestors(id).Reverse().Select(l => l.Name));

// Users and groups
User Caller(ClaimsPrincipal p) => data.Users.FirstOrDefault(u => u.Id.ToString() == p.FindFirstValue("sub"));
bool IsStaff(User u) => u.Role == "staff";
bool OfType(User u, string type) => u.Role.Equals(type, StringComparison.OrdinalIgnoreCase);
IEnumerable<Guid> UserLocs(User u) => IsStaff(u) ? u.StaffLocationIds : [u.LocationId];
bool Matches(User u, string search) => string.IsNullOrEmpty(search)
    || new[] { $"{u.FirstName} {u.LastName}", u.UniqueReference }.Any(s => s.Contains(search, StringComparison.OrdinalIgnoreCase));
JsonObject UserModel(User u) => JsonSerializer.SerializeToNode(new
{
    userId = u.Id, displayName = $"{u.FirstName} {u.LastName}", locationId = u.LocationId, locationString = LocString(u.LocationId),
    uniqueReference = u.UniqueReference, userType = IsStaff(u) ? 2 : 1, firstName = u.FirstName, lastName = u.LastName,
    language = u.Language, isActive = u.IsActive, externalDeactivatedDateTime = u.ExternalDeactivatedDateTime
}).AsObject();
object DistGroupDto(DistGroup g) => new { groupId = g.Id, name = g.Name, users = g.Members };
var liveDistGroups = data.DistributionGroups.Where(g => !g.IsDeleted);

// NotificationService builds "{Uri}/api/..." from a Uri that ends in "/", so its paths start with "//".
app.Use((ctx, next) =>
{
    ctx.Request.Path = new PathString(ctx.Request.Path.Value.Replace("//", "/"));
    return next();
});
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

// Sign-in: a token for a user of data.json, by id or user name, with the claims that the API's ClaimsPrincipalExtensions read.
app.MapGet("/token/{who}", (string who, string client) =>
{
    var u = data.Users.FirstOrDefault(x => x.Id.ToString() == who || x.UserName.Equals(who, StringComparison.OrdinalIgnoreCase));
    if (u == null) return Results.NotFound();
    var claims = new List<Claim>
    {
        new("sub", u.Id.ToString()), new("role", u.Role), new("location_id", u.LocationId.ToString()),
        new("language", u.Language), new("locale", u.Locale), new("client_id", client ?? "requests-web")
    };
    claims.AddRange(u.StaffLocationIds.Select(l => new Claim("staff_location_ids", l.ToString())));
    claims.AddRange(u.StaffPermissions.Select(p => new Claim("staff_permissions", p)));
    return Results.Text(new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity(claims), Issuer = "stubs-services", Audience = "requests-api", Expires = DateTime.UtcNow.AddHours(8),
        SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
    }));
});
app.MapGet("/stub/posted/{kind}", (string kind) => Posted(kind));

// LocationsService
app.MapPost("/api/locations/children", (List<Guid> ids) => ids.SelectMany(Descendants).Distinct());
app.MapGet("/api/locations/top", () => data.Locations.Where(l => l.ParentId == null).Select(l => new { locationId = l.Id, locationName = l.Name }).First());
app.MapPost("/api/locations/locationstrings", (List<Guid> ids) => ids.Select(LocString));
app.MapPost("/api/locations/parent/tree", (List<Guid> ids) => ids.SelectMany(SelfAndAncestors).DistinctBy(l => l.Id)
    .Select(l => new { locationId = l.Id, parentId = l.ParentId, name = l.Name, level = TypeOf(l).Level }));
app.MapGet("/api/locations/nearest-location-prison", ([FromBody] Guid locationId) =>
    SelfAndAncestors(locationId).FirstOrDefault(l => TypeOf(l).Name == "Prison") is Location prison ? Results.Ok(prison.Id) : Results.NotFound());

// MessageService (messaging and chat)
app.MapPost("/api/message/system/create", (JsonObject body) => Keep("system-messages", body));
app.MapPost("/api/message/anonymous/system/createbulk", (JsonObject body) =>
{
    foreach (var m in body["messages"].AsArray()) Keep("chat-messages", m);
});

// NotificationService
app.MapMethods("/api/notifications/queue/{userId:guid}", ["OPTIONS"], (Guid userId, Guid entityId, string setDateTime, string module) =>
    Keep("queued-notifications", JsonSerializer.SerializeToNode(new { userId, entityId, setDateTime, module })));
app.MapGet("/api/notifications/{userId:guid}/{module}", (Guid userId, string module) => Posted("queued-notifications")
    .Where(n => Guid.Parse(n["userId"].GetValue<string>()) == userId && n["module"].GetValue<string>() == module)
    .Select(n => Guid.Parse(n["entityId"].GetValue<string>())).Distinct());

// FileStorageService
app.MapPost("/api/file/data/deletion/file", (List<Guid> ids) =>
{
    foreach (var id in ids) Keep("file-deletions", JsonValue.Create(id));
});

// UsersService
app.MapGet("/api/users/{userId:guid}", (Guid userId) => data.Users.FirstOrDefault(u => u.Id == userId) is User u ? Results.Ok(UserModel(u)) : Results.NotFound());
app.MapPost("/api/users/list", (List<Guid> ids) => data.Users.Where(u => ids.Contains(u.Id)).Select(UserModel));
app.MapPost("/api/users/{type}/locations/children", (string type, UsersQuery q) => data.Users.Where(u => OfType(u, type)
    && UserLocs(u).Any(Tree(q.LocationIds).Contains) && (q.UserIds == null || q.UserIds.Count == 0 || q.UserIds.Contains(u.Id))).Select(UserModel));
app.MapGet("/api/users/supervised", (ClaimsPrincipal p, string search, string sort, string direction, int page = 1, int items = 10) =>
{
    var locations = Tree(Caller(p).StaffLocationIds);
    var found = data.Users.Where(u => !IsStaff(u) && locations.Contains(u.LocationId) && Matches(u, search));
    Func<User, string> column = sort switch
    {
        "Surname" => u => u.LastName, "Location" => u => LocString(u.LocationId), "UserId" => u => u.UniqueReference, _ => u => u.FirstName
    };
    var sorted = (direction == "Descending" ? found.OrderByDescending(column) : found.OrderBy(column)).ToList();
    var results = sorted.Skip((page - 1) * items).Take(items).Select(u =>
    {
        var m = UserModel(u);
        m["id"] = u.Id;
        m["uniqueId"] = u.UniqueReference;
        return m;
    }).ToList();
    return new { results, resultCount = results.Count, pageSize = items, totalCount = sorted.Count, totalPages = (sorted.Count + items - 1) / items, currentPage = page, search };
}).RequireAuthorization();
app.MapPost("/api/groups/inmates", (List<Guid> ids) => data.Groups.Where(g => g.Members.Any(ids.Contains)).Select(g => g.Id));
app.MapPost("/api/groups/names", (List<Guid> ids) => data.Groups.Where(g => ids.Contains(g.Id)).Select(g => g.Name));
app.MapGet("/api/distributiongroups/{groupId:guid}/staff", (Guid groupId, ClaimsPrincipal p) =>
    liveDistGroups.Any(g => g.Id == groupId && IsStaff(Caller(p)) && g.Members.Contains(Caller(p).Id))).RequireAuthorization();
app.MapPost("/api/distributiongroups/names", (List<Guid> ids, bool ignoreQueryFilter) =>
    (ignoreQueryFilter ? data.DistributionGroups : liveDistGroups).Where(g => ids.Contains(g.Id)).Select(DistGroupDto));
app.MapPost("/api/distributiongroups/names/anonymous", (List<Guid> ids) => liveDistGroups.Where(g => ids.Contains(g.Id)).Select(DistGroupDto));

app.Run();

record LocationType(Guid Id, string Name, int Level);
record Location(Guid Id, string Name, Guid? ParentId, Guid TypeId);
record User(Guid Id, string UserName, string Role, string FirstName, string LastName, string UniqueReference, string Language, string Locale,
    Guid LocationId, List<Guid> StaffLocationIds, List<string> StaffPermissions, bool IsActive, DateTime? ExternalDeactivatedDateTime);
record Group(Guid Id, string Name, List<Guid> Members);
record DistGroup(Guid Id, string Name, bool IsDeleted, List<Guid> Members);
record Data(List<LocationType> LocationTypes, List<Location> Locations, List<User> Users, List<Group> Groups, List<DistGroup> DistributionGroups);
record UsersQuery(List<Guid> LocationIds, List<Guid> UserIds);
