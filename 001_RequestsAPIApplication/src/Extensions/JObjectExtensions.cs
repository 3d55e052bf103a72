using Newtonsoft.Json.Linq;

namespace Requests.API.Application.Extensions
{
    public static class JObjectExtensions
    {
        /// <summary>
        /// The text for key in the loaded string resource, or the key itself when the resource has none.
        /// </summary>
        public static string GetLocalizedString(this JObject resource, string key)
        {
            return resource?[key]?.ToString() ?? key;
        }
    }
}
