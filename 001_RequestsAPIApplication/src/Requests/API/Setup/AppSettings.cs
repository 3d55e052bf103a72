namespace Requests.API.Setup
{
    /// <summary>
    /// The "AppSettings" section of the configuration.
    /// </summary>
    public class AppSettings
    {
        public string LocationsUrl { get; set; }
        public string IdentityUrl { get; set; }
        /// <summary>
        /// File name of the default string resource in the lang folder, e.g. "en.json".
        /// </summary>
        public string StringResource { get; set; }
    }
}
