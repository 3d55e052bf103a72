/*
 * Exposes a JSON resource object as a settable property, through a getter and through a
 * per-language lookup.
 */
using Newtonsoft.Json.Linq;

namespace Requests.API.Application.Abstractions
{
    public interface IStringResourceService
    {
        JObject Resource { get; set; }

        JObject GetResource();

        JObject GetResourceWithLangParam(string lang);
    }
}
