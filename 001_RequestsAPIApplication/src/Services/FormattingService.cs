/*
 * Fetches the unique-reference formatting rules for external and inmate references from the
 * identity service. The constructor appends "/api" to AppSettings.IdentityUrl once. Each method
 * then adds its own path, sends a GET through the injected HttpClient, reads the body as a string
 * and deserializes it into UniqueReferenceFormattingModel with Newtonsoft.Json.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;
using Requests.API.Setup;

namespace Requests.API.Application.Services
{
    public class FormattingService : IFormattingService
    {
        private readonly HttpClient _httpClient;
        private readonly string _identityUrl;

        public FormattingService(HttpClient httpClient, IOptions<AppSettings> options)
        {
            _httpClient = httpClient;
            _identityUrl = options.Value.IdentityUrl + "/api";
        }
        public async Task<UniqueReferenceFormattingModel> GetExternalUniqueReferenceFormatting()
        {
            var url = _identityUrl + "/formatting/uniquereference/external";

            var response = await _httpClient.GetAsync(url);
            var json = await response.Content.ReadAsStringAsync();
            // A body that is the JSON literal null deserializes to a null model.
            return JsonConvert.DeserializeObject<UniqueReferenceFormattingModel>(json);
        }
        public async Task<UniqueReferenceFormattingModel> GetInmateUniqueReferenceFormatting()
        {
            var url = _identityUrl + "/formatting/uniquereference/inmate";

            var response = await _httpClient.GetAsync(url);
            var json = await response.Content.ReadAsStringAsync();
            // This repeats the external fetch exactly and differs only in the final path segment.
            return JsonConvert.DeserializeObject<UniqueReferenceFormattingModel>(json);
        }
    }
}
