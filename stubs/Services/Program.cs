// Stand-in for the services Requests.API calls over HTTP: identity/users (UsersService, FormattingService, sign-in),
// locations (LocationsService), messaging and chat (MessageService), notifications (NotificationService) and file storage
// (FileStorageService). Answers are computed from data.json; what is posted is kept in memory and read back by GET /stub/posted/{kind}.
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
object LocModel(Location l, Guid userId) => new
{
    locationId = l.Id, name = l.Name, orderableName = l.Name, description = l.Description, parentId = l.ParentId, userId,
    locationType = new { locationTypeId = l.TypeId, name = TypeOf(l).Name, parentId = TypeOf(l).ParentId, level = TypeOf(l).Level },
    children = data.Locations.Where(c => c.ParentId == l.Id).Select(c => LocModel(c, userId)).ToList()
};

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
var groupTypes = new[] { "Admin", "Inmate", "Staff", "External", "None" };
object GroupDto(Group g) => new { groupId = g.Id, name = g.Name, type = Array.IndexOf(groupTypes, g.Type), users = g.Members };
object DistGroupDto(DistGroup g) => new { groupId = g.Id, name = g.Name, type = Array.IndexOf(groupTypes, "Staff"), users = g.Members };
var liveDistGroups = data.DistributionGroups.Where(g => !g.IsDeleted);
// Staff belong to a distribution group as members, inmates by living in (a child of) one of its locations.
bool InDistGroup(DistGroup g, User u) => g.Members.Contains(u.Id) || (!IsStaff(u) && Tree(g.LocationIds).Contains(u.LocationId));
IResult UsersInLocations(string type, UsersQuery q, bool withChildren)
{
    var locations = withChildren ? Tree(q.LocationIds) : q.LocationIds;
    return Results.Ok(data.Users.Where(u => OfType(u, type) && UserLocs(u).Any(locations.Contains)
        && (q.UserIds == null || q.UserIds.Count == 0 || q.UserIds.Contains(u.Id)) && Matches(u, q.Search)).Select(UserModel));
}

// NotificationService builds "{Uri}/api/..." from a Uri that ends in "/", so its paths start with "//".
app.Use((ctx, next) =>
{
    ctx.Request.Path = new PathString(ctx.Request.Path.Value.Replace("//", "/"));
    return next();
});
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

// Sign-in: a token for a user of data.json, by id or user name, with the claims listed in CLAIMS.md.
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
app.MapGet("/api/locations/tree/list/{id:guid}", (Guid id) => Loc(id) == null ? Results.NotFound() : Results.Ok(Tree([id])));
app.MapPost("/api/locations/children", (List<Guid> ids) => ids.SelectMany(Descendants).Distinct());
app.MapGet("/api/locations/top", () => data.Locations.Where(l => l.ParentId == null).Select(l => new { locationId = l.Id, locationName = l.Name }).First());
app.MapGet("/api/locations/relate", ([FromBody] List<Guid> ids) => ids.SelectMany(i => SelfAndAncestors(i).Select(l => l.Id).Concat(Descendants(i))).Distinct());
app.MapGet("/api/locations/allocations", (ClaimsPrincipal p) => UserLocs(Caller(p)).Select(Loc).Select(l => LocModel(l, Caller(p).Id))).RequireAuthorization();
app.MapPost("/api/locations/locationstrings", (List<Guid> ids) => ids.Select(LocString));
app.MapPost("/api/locations/userlocation/contain/{locationId:guid}", (Guid locationId, List<Guid> ids) =>
    ids.Where(i => SelfAndAncestors(locationId).Any(l => l.Id == i)));
app.MapPost("/api/locations/parent/tree", (List<Guid> ids) => ids.SelectMany(SelfAndAncestors).DistinctBy(l => l.Id)
    .Select(l => new { locationId = l.Id, parentId = l.ParentId, name = l.Name, level = TypeOf(l).Level }));
app.MapGet("/api/locations/nearest-location-prison", ([FromBody] Guid locationId) =>
    SelfAndAncestors(locationId).FirstOrDefault(l => TypeOf(l).Name == "Prison") is Location prison ? Results.Ok(prison.Id) : Results.NotFound());

// FormattingService
app.MapGet("/api/formatting/uniquereference/{kind}", (string kind) => data.Formatting[kind] is JsonNode f ? Results.Ok(f) : Results.NotFound());

// MessageService (messaging and chat)
app.MapPost("/api/message/system/create", (JsonObject body) => Keep("system-messages", body));
app.MapPost("/api/message/system/multiple/create", (JsonObject body) =>
{
    foreach (var m in body["models"].AsArray()) Keep("system-messages-multiple", m);
});
app.MapPost("/api/message/anonymous/system/createbulk", (JsonObject body) =>
{
    foreach (var m in body["messages"].AsArray()) Keep("chat-messages", m);
});

// NotificationService
app.MapMethods("/api/notifications/{userId:guid}/{module}", ["OPTIONS"], (Guid userId, string module, bool isSet) =>
    Keep("notifications", JsonSerializer.SerializeToNode(new { userId, module, isSet })));
app.MapMethods("/api/notifications/queue/{userId:guid}", ["OPTIONS"], (Guid userId, Guid entityId, string setDateTime, string module) =>
    Keep("queued-notifications", JsonSerializer.SerializeToNode(new { userId, entityId, setDateTime, module })));
app.MapPost("/api/notifications/queue/setbulk", (JsonObject body) =>
{
    foreach (var e in body["AssociatedEntity"].AsArray())
        Keep("queued-notifications", JsonSerializer.SerializeToNode(new { userId = body["UserId"], entityId = e["EntityId"], setDateTime = e["SetDateTime"], module = body["Module"] }));
});
app.MapGet("/api/notifications/{userId:guid}/{module}", (Guid userId, string module) => Posted("queued-notifications")
    .Where(n => Guid.Parse(n["userId"].GetValue<string>()) == userId && n["module"].GetValue<string>() == module)
    .Select(n => Guid.Parse(n["entityId"].GetValue<string>())).Distinct());

// FileStorageService
app.MapGet("/api/file/{fileId:guid}", (Guid fileId) =>
    data.Files.FirstOrDefault(f => f.Id == fileId && !Posted("file-deletions").Any(d => d.GetValue<Guid>() == fileId)) is StoredFile f
        ? Results.File(Encoding.UTF8.GetBytes(f.Content), f.ContentType, f.FileName) : Results.NotFound());
app.MapPost("/api/file/data/deletion/file", (List<Guid> ids) =>
{
    foreach (var id in ids) Keep("file-deletions", JsonValue.Create(id));
});

// UsersService
app.MapGet("/api/users/{userId:guid}", (Guid userId) => data.Users.FirstOrDefault(u => u.Id == userId) is User u ? Results.Ok(UserModel(u)) : Results.NotFound());
app.MapPost("/api/users/list", (List<Guid> ids) => data.Users.Where(u => ids.Contains(u.Id)).Select(UserModel));
app.MapPost("/api/users/{type}/locations", (string type, UsersQuery q) => UsersInLocations(type, q, false));
app.MapPost("/api/users/{type}/locations/children", (string type, UsersQuery q) => UsersInLocations(type, q, true));
app.MapPost("/api/users/{type}/locations/search", (string type, UsersQuery q) => UsersInLocations(type, q, false));
app.MapPost("/api/users/{type}/excluded", (string type, bool activeOnly, List<Guid> ids) =>
    data.Users.Where(u => OfType(u, type) && !ids.Contains(u.Id) && (!activeOnly || u.IsActive)).Select(UserModel));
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
app.MapGet("/api/users/{userId:guid}/details/{type}", (Guid userId, string type) =>
    data.Users.FirstOrDefault(u => u.Id == userId && OfType(u, type)) is User u
        ? Results.Ok(new
        {
            userId = u.Id, locationId = u.LocationId, displayName = $"{u.FirstName} {u.LastName}",
            groups = data.Groups.Where(g => g.Members.Contains(u.Id)).Select(g => new { id = g.Id, name = g.Name }),
            distGroups = liveDistGroups.Where(g => InDistGroup(g, u)).Select(g => new { id = g.Id, name = g.Name, moduleIds = g.ModuleIds })
        })
        : Results.NotFound());
app.MapPost("/api/staff/locations", (List<Guid> ids) =>
    data.Users.Where(u => IsStaff(u) && ids.Contains(u.Id)).Select(u => new { userId = u.Id, locationIds = u.StaffLocationIds }));
app.MapGet("/api/modules/{hexCode}/id", (string hexCode) =>
    data.Modules.FirstOrDefault(m => m.HexCode.Equals(hexCode.Replace("0x", "", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase)) is Module m
        ? Results.Ok(m.Id) : Results.NotFound());
app.MapPost("/api/groups", (List<Guid> ids) => data.Groups.Where(g => ids.Contains(g.Id)).Select(GroupDto));
app.MapPost("/api/groups/inmates", (List<Guid> ids) => data.Groups.Where(g => g.Members.Any(ids.Contains)).Select(g => g.Id));
app.MapPost("/api/groups/names", (List<Guid> ids) => data.Groups.Where(g => ids.Contains(g.Id)).Select(g => g.Name));
app.MapPost("/api/groups/staff", (List<Guid> ids) => data.Groups.Where(g => ids.Contains(g.Id) && g.Type == "Staff").Select(GroupDto));
app.MapPost("/api/groups/locations", (List<Guid> ids) => data.Groups.Where(g => g.LocationIds.Any(ids.Contains)).Select(g => g.Id));
app.MapGet("/api/distributiongroups/{groupId:guid}/staff", (Guid groupId, ClaimsPrincipal p) =>
    liveDistGroups.Any(g => g.Id == groupId && IsStaff(Caller(p)) && g.Members.Contains(Caller(p).Id))).RequireAuthorization();
app.MapPost("/api/distributiongroups/names", (List<Guid> ids, bool ignoreQueryFilter) =>
    (ignoreQueryFilter ? data.DistributionGroups : liveDistGroups).Where(g => ids.Contains(g.Id)).Select(DistGroupDto));
app.MapPost("/api/distributiongroups/names/anonymous", (List<Guid> ids) => liveDistGroups.Where(g => ids.Contains(g.Id)).Select(DistGroupDto));
app.MapGet("/api/distributiongroups/location/{locationId:guid}", (Guid locationId) => liveDistGroups.Where(g => g.LocationIds.Contains(locationId)).Select(g => g.Id));
app.MapPost("/api/distributiongroups/inmates", (List<Guid> ids) =>
    data.Users.Where(u => !IsStaff(u) && liveDistGroups.Any(g => ids.Contains(g.Id) && InDistGroup(g, u))).Select(u => u.Id));
app.MapPost("/api/distributiongroups/locations", (List<Guid> ids) =>
    liveDistGroups.Where(g => g.LocationIds.Any(ids.Contains)).Select(g => new { groupId = g.Id, groupName = g.Name, userIds = g.Members }));

app.Run();

record LocationType(Guid Id, string Name, Guid? ParentId, int Level);
record Location(Guid Id, string Name, string Description, Guid? ParentId, Guid TypeId);
record User(Guid Id, string UserName, string Role, string FirstName, string LastName, string UniqueReference, string Language, string Locale,
    Guid LocationId, List<Guid> StaffLocationIds, List<string> StaffPermissions, bool IsActive, DateTime? ExternalDeactivatedDateTime);
record Group(Guid Id, string Name, string Type, List<Guid> Members, List<Guid> LocationIds);
record DistGroup(Guid Id, string Name, bool IsDeleted, List<int> ModuleIds, List<Guid> Members, List<Guid> LocationIds);
record Module(string HexCode, int Id, string Name);
record StoredFile(Guid Id, string FileName, string ContentType, string Content);
record Data(JsonObject Formatting, List<LocationType> LocationTypes, List<Location> Locations, List<User> Users, List<Group> Groups,
    List<DistGroup> DistributionGroups, List<Module> Modules, List<StoredFile> Files);
record UsersQuery(List<Guid> LocationIds, List<Guid> UserIds, string Search);
