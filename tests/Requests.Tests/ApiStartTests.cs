/*
 * Exercises the running API through the shared fixture's in-process server. It checks the root
 * redirect and the Swagger document, reading seeded file types, and the data-export endpoint that
 * writes a file under the content root. It also checks message localisation driven by the token's
 * language claim, and the split between missing and insufficient credentials. Clients come from
 * the fixture, either unauthenticated from its factory or signed in as a seeded user.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Requests.Tests
{
    /// <summary>
    /// Shares the fixture with every class in the same collection, so these tests run one after
    /// another against one server and one database.
    /// </summary>
    [Collection("api")]
    public class ApiStartTests
    {
        private readonly ApiFixture _api;

        public ApiStartTests(ApiFixture api) => _api = api;

        [Fact]
        public async Task Root_redirects_to_swagger_which_lists_every_controller()
        {
            // Redirects are not followed, so the 302 and its Location header can be checked
            // directly.
            var client = _api.Factory.CreateClient(new() { AllowAutoRedirect = false });
            var root = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
            Assert.EndsWith("/swagger", root.Headers.Location.ToString());

            // Every key of the document's paths object is a route template, and each listed
            // controller must own at least one that begins with /api/{name}/.
            var paths = ((JObject)JObject.Parse(await client.GetStringAsync("/swagger/v1/swagger.json"))["paths"]).Properties().Select(p => p.Name).ToList();
            foreach (var controller in new[] { "AccessTime", "DataExtraction", "File", "Quota", "Reporting", "Requests", "StatusHistory" })
                Assert.Contains(paths, p => p.StartsWith($"/api/{controller}/"));
        }

        [Fact]
        public async Task Inmate_gets_the_seeded_file_types()
        {
            var client = await _api.ClientFor("dan");
            var types = JArray.Parse(await client.GetStringAsync("api/File/supported")).Select(t => (string)t).ToList();
            Assert.Contains(".pdf", types);
        }

        [Fact]
        public async Task Staff_lists_and_exports_entities()
        {
            var client = await _api.ClientFor("alice");
            var names = JArray.Parse(await client.GetStringAsync("api/DataExtraction/entities")).Select(t => (string)t).ToList();
            Assert.Contains("Request", names);
            Assert.Contains("Status", names);

            // The endpoint answers with only the file name, the entity name plus a yyyyMMddTHHmmss
            // stamp. The file itself is read from the exports folder under the fixture's content
            // root and deleted afterwards.
            var file = await client.GetStringAsync("api/DataExtraction/export?entityName=Status");
            Assert.Matches(@"^Status_\d{8}T\d{6}\.json$", file);
            var path = System.IO.Path.Combine(_api.ContentRoot, "exports", file);
            Assert.Contains(JArray.Parse(System.IO.File.ReadAllText(path)), s => (string)s["Name"] == "New");
            System.IO.File.Delete(path);

            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/DataExtraction/export?entityName=Nothing")).StatusCode);
        }

        /// <summary>
        /// For fr the body is the French text, while de and a path-like value both come back with
        /// the default English text.
        /// </summary>
        [Theory]
        [InlineData("fr", "Aucun horaire d'accès pour ce lieu")]
        [InlineData("de", "No access time for location")]
        [InlineData("../appsettings", "No access time for location")]
        public async Task A_message_is_in_the_language_of_the_token_when_lang_has_its_file(string language, string message)
        {
            // Signed here with the API's key, so that the language claim can be any value.
            var settings = (IConfiguration)_api.Factory.Services.GetService(typeof(IConfiguration));
            // A fresh location has no access times, so saving an empty list for it answers 404
            // with the message text as the whole body.
            var location = Guid.NewGuid();
            var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("sub", Guid.NewGuid().ToString()), new Claim("role", "staff"), new Claim("staff_location_ids", location.ToString()), new Claim("language", language) }),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["Jwt:Key"])), SecurityAlgorithms.HmacSha256)
            });
            var client = _api.Factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await client.PutAsync($"api/AccessTime/save?locationId={location}", JsonContent.Create(new object[0]));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal(message, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task No_token_gives_401_and_an_inmate_on_a_staff_route_gives_403()
        {
            // A client with no Authorization header gets 401, while a valid inmate token on a
            // staff-only route is authenticated but gets 403.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.Factory.CreateClient().GetAsync("api/File/supported")).StatusCode);
            var inmate = await _api.ClientFor("dan");
            Assert.Equal(HttpStatusCode.Forbidden, (await inmate.GetAsync("api/DataExtraction/entities")).StatusCode);
        }
    }
}
