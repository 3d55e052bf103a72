/*
 * Calls a remote notifications service to flag, queue and read notifications for the "Requests"
 * module. The constructor stores the HttpClient and base Uri only when
 * Modules:Notifications:Active is true. The two single-notification Set methods check the same
 * switch and do nothing when it is off. SetBulkQueuesNotificationAsync and
 * GetEntityIdsByUserAndModule use those fields without checking it, so they need the module to be
 * active.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Models;
using Microsoft.Extensions.Configuration;

namespace Requests.API.Application.Services
{
    public class NotificationService : INotificationService
    {
        #region Private fields
        /// <summary>
        /// Kept as a Uri and turned back into text through its ToString whenever a route is built
        /// by interpolation.
        /// </summary>
        private readonly Uri _notificationsUrl;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The module identifier sent to the service, in the path, the query or the JSON body
        /// depending on the call.
        /// </summary>
        private const string MODULE_NAME = "Requests";
        private readonly bool _notificationsOn;

        #endregion

        #region Constructor
        public NotificationService(HttpClient httpClient, IConfiguration config)
        {
            _notificationsOn = config.GetValue<bool>("Modules:Notifications:Active");
            if (_notificationsOn)
            {
                _httpClient = httpClient;
                _notificationsUrl = new Uri(config.GetValue<string>("Modules:Notifications:Url"));
            }
        }
        #endregion

        #region Public methods
        public async Task SetNotificationAsync(Guid userId)
        {
            if (_notificationsOn)
            {
                string url = $"{_notificationsUrl}/api/notifications/{userId}/{MODULE_NAME}";

                // true.ToString() yields "True", so AddQueryString produces a URL ending in
                // "/Requests?isSet=True".
                var queryParams = new Dictionary<string, string>
                {
                    { "isSet", true.ToString() },
                };
                url = QueryHelpers.AddQueryString(url, queryParams);

                // The flag is sent with the OPTIONS verb and no body, and the response is not
                // read.
                await _httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Options, url));
            }
        }

        public async Task SetQueuedNotificationAsync(Guid userId, Guid entityId, DateTime notificationDateTime)
        {
            if (_notificationsOn)
            {
                string url = $"{_notificationsUrl}/api/notifications/queue/{userId}";

                // The time is converted to UTC and then formatted by DateTime.ToString, whose
                // format follows the current culture; AddQueryString URL-encodes each value.
                var queryParams = new Dictionary<string, string>
                {
                    { "entityId", entityId.ToString() },
                    { "setDateTime", notificationDateTime.ToUniversalTime().ToString() },
                    { "module", MODULE_NAME }
                };
                url = QueryHelpers.AddQueryString(url, queryParams);

                await _httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Options, url));
            }
        }

        public async Task SetBulkQueuesNotificationAsync(Guid userId, List<BulkQueuesNotificationAssociatedEntity> associatedEntities)
        {
            // Sends without checking the module switch, unlike the two methods above.
            string url = $"{_notificationsUrl}/api/notifications/queue/setbulk";

            var model = new BulkQueuesNotificationModel
            {
                Module = MODULE_NAME,
                AssociatedEntity = associatedEntities,
                UserId = userId,
            };

            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            // An explicit POST message carries the JSON model; the response is not read.
            await _httpClient.SendAsync(new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = content
            });
        }

        /// <summary>
        /// Uses the same route as SetNotificationAsync but with GET and no query; returns the
        /// entity ids, or an empty list on a non-success status.
        /// </summary>
        public async Task<List<Guid>> GetEntityIdsByUserAndModule(Guid userId)
        {
            string url = $"{_notificationsUrl}/api/notifications/{userId}/{MODULE_NAME}";

            HttpResponseMessage response = await _httpClient.GetAsync(url);
            string result = await response.Content.ReadAsStringAsync();
            return response.IsSuccessStatusCode ?
                JsonConvert.DeserializeObject<List<Guid>>(result) : new List<Guid>();
        }
        #endregion
    }
}
