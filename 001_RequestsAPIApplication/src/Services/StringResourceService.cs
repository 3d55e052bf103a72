/*
 * Loads JSON string tables from files in the "lang" folder under the content root. The constructor
 * reads the configured default file once into Resource. GetResource picks a file from the current
 * user's language, and GetResourceWithLangParam picks one from a caller-supplied code. Both
 * methods re-read the file on every call and return Resource if anything fails. Paths built from a
 * language code are checked by EnsureInLanguageFolder before they are opened.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Requests.API.Setup;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Extensions;

namespace Requests.API.Application.Services
{
    public class StringResourceService : IStringResourceService
    {
        /// <summary>
        /// Holds the default table. It starts as an empty JObject and is replaced only if the
        /// default file parses, and both lookup methods return this same instance as their
        /// fallback.
        /// </summary>
        public JObject Resource
        {
            get;
            set;
        }

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IServiceProvider _serviceProvider;
        private readonly IOptions<AppSettings> _options;
        private readonly ILogger<StringResourceService> _logger;

        public StringResourceService(IOptions<AppSettings> options, IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor, ILogger<StringResourceService> logger)
        {
            _logger = logger;
            _options = options;
            _serviceProvider = serviceProvider;
            _httpContextAccessor = httpContextAccessor;
            // This is assigned before the read so that a missing or malformed default file leaves
            // an empty object rather than null.
            Resource = new JObject();
            var resource = options.Value.StringResource;
#pragma warning disable CA2000 // Dispose objects before losing scope
            // The scope is disposed when the constructor ends, and the services below are resolved
            // from serviceProvider itself.
            using var scope = serviceProvider.GetRequiredService<IServiceScopeFactory>().CreateScope();
#pragma warning restore CA2000 // Dispose objects before losing scope
            {
                var hostingEnvironment = serviceProvider.GetService<IHostingEnvironment>();
                var langFolder = Path.Combine(hostingEnvironment.ContentRootPath, "lang");
                resource = Path.Combine(langFolder, resource);
                try
                {
                    using StreamReader sr = new StreamReader(resource);
                    var json = sr.ReadToEnd();
                    Resource = JObject.Parse(json);
                }
                catch (Exception e)
                {
                    // The failure is logged at Information level and swallowed, so construction
                    // still succeeds with an empty Resource.
                    _logger.LogInformation("---- Cannot get string resource in {0}: {1}", nameof(StringResourceService), e.Message);
                }
            }
        }

        public JObject GetResource()
        {
            try
            {
                var hostingEnvironment = _serviceProvider.GetService<IHostingEnvironment>();
                var contentRootPath = hostingEnvironment.ContentRootPath;
                var principal = _httpContextAccessor.HttpContext?.User;
                // With no HttpContext or user, the code is "en". An authenticated user gets
                // principal.GetLanguage(), and an unauthenticated user gets an empty string. For
                // example, an authenticated user whose language is "fr" reads lang/fr.json, and an
                // anonymous user reads the configured default file.
                var language = principal == null
                               ? "en"
                               : principal.Identity.IsAuthenticated
                                   ? principal.GetLanguage()
                                   : string.Empty;
                var resource = string.IsNullOrEmpty(language)
                               ? Path.Combine("lang", _options.Value.StringResource)
                               : Path.Combine("lang", $"{language}.json");

                resource = Path.Combine(contentRootPath, resource);
                // Only paths built from a language code are checked here; the configured default
                // path is not.
                if (!string.IsNullOrEmpty(language))
                {
                    EnsureInLanguageFolder(contentRootPath, resource);
                }

                using StreamReader sr = new StreamReader(resource);
                var json = sr.ReadToEnd();
                return JObject.Parse(json);
            }
            catch (Exception e)
            {
                _logger.LogInformation("---- Cannot get string resource in {0}: {1}", nameof(StringResourceService), e.Message);
                // Any exception, including the ArgumentException from EnsureInLanguageFolder, ends
                // here. The caller then receives the shared constructor-loaded object.
                return Resource;
            }
        }

        public JObject GetResourceWithLangParam(string lang)
        {
            try
            {
                var hostingEnvironment = _serviceProvider.GetService<IHostingEnvironment>();
                var contentRootPath = hostingEnvironment.ContentRootPath;
                // A null or empty lang selects the configured default file; any other value
                // becomes "{lang}.json" inside lang.
                var resource = string.IsNullOrEmpty(lang)
                               ? Path.Combine("lang", _options.Value.StringResource)
                               : Path.Combine("lang", $"{lang}.json");

                resource = Path.Combine(contentRootPath, resource);
                if (!string.IsNullOrEmpty(lang))
                {
                    EnsureInLanguageFolder(contentRootPath, resource);
                }

                using StreamReader sr = new StreamReader(resource);
                var json = sr.ReadToEnd();
                return JObject.Parse(json);
            }
            catch (Exception e)
            {
                _logger.LogInformation("---- Cannot get string resource in {0}: {1}", nameof(StringResourceService), e.Message);
                return Resource;
            }
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath before the ordinal prefix comparison. The
        /// trailing separator stops a sibling such as "lang2" from matching "lang". For example,
        /// lang "../x" gives lang/../x.json, which resolves outside the folder and throws.
        /// </summary>
        private static void EnsureInLanguageFolder(string contentRootPath, string filePath)
        {
            var langFolder = Path.GetFullPath(Path.Combine(contentRootPath, "lang"));
            if (!langFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                langFolder += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(filePath);
            if (!fullPath.StartsWith(langFolder, StringComparison.Ordinal))
            {
                throw new ArgumentException("Language file is not located in the language folder.");
            }
        }
    }
}
