/*
 * Wraps a remote locations service over HTTP with Newtonsoft.Json. The constructor builds one base
 * address from the configured LocationsUrl plus "/api". Each method appends its own
 * "/locations/..." route, sends a GET or a POST (id lists go as JSON bodies) and deserializes the
 * JSON reply. Calls share nothing but the injected HttpClient and that base address, so they can
 * be made in any order. A non-success status becomes an empty list, or an empty id for the top
 * location; transport errors propagate, except in the nearest-location lookup, which catches any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Models;
using Requests.API.Setup;
using Microsoft.Extensions.Options;

namespace Requests.API.Application.Services
{
    public class LocationsService : ILocationsService
    {
        private readonly HttpClient _httpClient;
        private readonly string _locationsUrl;

        public LocationsService(HttpClient httpClient, IOptions<AppSettings> options)
        {
            _httpClient = httpClient;
            // Appending "/api" once here lets every route below start at "/locations", so a
            // LocationsUrl of X gives X/api/locations/top.
            _locationsUrl = options.Value.LocationsUrl + "/api";
        }

        public async Task<List<Guid>> GetTreeListFromIdAsync(Guid id)
        {
            // The id is placed in the path in its default Guid text form rather than sent as a
            // body.
            string url = $"{_locationsUrl}/locations/tree/list/{id}";

            HttpResponseMessage response = await _httpClient.GetAsync(url);

            string result = await response.Content.ReadAsStringAsync();

            // The body is read before the status is checked, and on failure it is discarded for a
            // new empty list; a success body of literal null would deserialize to null rather than
            // to an empty list.
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<Guid>>(result) : new List<Guid>();
        }

        public async Task<List<Guid>> GetChildrenIds(List<Guid> ids)
        {
            string url = _locationsUrl + "/locations/children";
            // The ids travel as a JSON array in a POST body, so the list length is not limited by
            // URL length.
            var content = new StringContent(JsonConvert.SerializeObject(ids), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync(url, content);

            string result = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<Guid>>(result) : new List<Guid>();
        }

        public async Task<LocationModel> GetTopLocation()
        {
            string url = _locationsUrl + "/locations/top";

            HttpResponseMessage response = await _httpClient.GetAsync(url);

            string result = await response.Content.ReadAsStringAsync();

            // On a non-success status the model is null, which gives an empty id and no name.
            var model = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<TopLocationModel>(result) : null;

            // A new LocationModel is built even on failure, so callers get a non-null object and
            // must compare LocationId with Guid.Empty to tell that no top location came back.
            return new LocationModel
            {
                LocationId = model?.LocationId ?? Guid.Empty,
                Name = model?.LocationName
            };
        }

        public async Task<List<Guid>> GetRelatedLocationIds(List<Guid> ids)
        {
            string url = _locationsUrl + "/locations/relate";
            // This is a GET that carries the ids as a JSON body; GetAsync takes no content, so an
            // explicit HttpRequestMessage is sent through SendAsync.
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
                Content = new StringContent(JsonConvert.SerializeObject(ids), Encoding.UTF8, "application/json")
            };

            HttpResponseMessage response = await _httpClient.SendAsync(request);

            string result = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<Guid>>(result) : new List<Guid>();
        }

        public async Task<List<LocationModel>> GetAllocations()
        {
            string url = _locationsUrl + "/locations/allocations";

            HttpResponseMessage response = await _httpClient.GetAsync(url);

            string result = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<LocationModel>>(result) : new List<LocationModel>();
        }

        public async Task<List<string>> GetLocationStrings(List<Guid> locationIds)
        {
            string url = _locationsUrl + "/locations/locationstrings";

            var content = new StringContent(JsonConvert.SerializeObject(locationIds), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync(url, content);

            string result = await response.Content.ReadAsStringAsync();

            // Returns whatever strings the service sends back for the posted ids, or an empty list
            // on a non-success status.
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<string>>(result) : new List<string>();
        }

        public async Task<List<Guid>> GetUserLocationTreeContainLocation(Guid locationId, List<Guid> userLocaionIds)
        {
            // The location to test goes in the path, while the user's location ids go in the JSON
            // body below.
            string url = $"{_locationsUrl}/locations/userlocation/contain/{locationId}";

            var content = new StringContent(JsonConvert.SerializeObject(userLocaionIds), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync(url, content);
            string result = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<Guid>>(result) : new List<Guid>();
        }

        public async Task<List<LocationLevelModel>> GetParentTreeLocation(List<Guid> locationIds)
        {
            string url = _locationsUrl + "/locations/parent/tree";
            var content = new StringContent(JsonConvert.SerializeObject(locationIds), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync(url, content);

            string result = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<LocationLevelModel>>(result) : new List<LocationLevelModel>();
        }

        public async Task<Guid> GetNearestLocationMatchLocationPrison(Guid locationId)
        {
            try
            {
                string url = _locationsUrl + "/locations/nearest-location-prison";
                // Like GetRelatedLocationIds, a GET with a body; the single Guid serializes to a
                // JSON string value such as "\"<guid>\"", not to an array.
                var request = new HttpRequestMessage()
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(url),
                    Content = new StringContent(JsonConvert.SerializeObject(locationId), Encoding.UTF8, "application/json")
                };

                var response = await _httpClient.SendAsync(request);

                // EnsureSuccessStatusCode throws on a non-success status, and the catch below
                // turns that, a transport error or a bad reply alike into Guid.Empty.
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();

                // The reply is expected to be one JSON string holding a Guid.
                return JsonConvert.DeserializeObject<Guid>(result);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }
    }
}
