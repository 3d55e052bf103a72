/*
 * Wraps HTTP calls to the identity service's user, group and distribution group endpoints. Each
 * public method builds a URL under _identityUrl and passes it, with a fallback value, to GetAsync
 * or PostAsync. PostAsync first serializes the body to JSON with Newtonsoft. Both then go through
 * ReadAsync, which deserializes the response only on a success status and otherwise returns the
 * fallback. The only shared state is the injected HttpClient and the URL prefix fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Enums;
using Requests.API.Application.Models.Users;
using Requests.API.Setup;
using Requests.Infrastructure.Models.Enums;
using Microsoft.Extensions.Options;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Typed client for the users, groups and distribution groups of the identity service; every call is
    /// relative to the configured IdentityUrl with "/api" appended.
    /// </summary>
    public class UsersService : IUsersService
    {
        /// <summary>
        /// Supplied by the constructor and never disposed here, so its lifetime belongs to whoever
        /// created it.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _identityUrl;

        public UsersService(HttpClient httpClient, IOptions<AppSettings> options)
        {
            _httpClient = httpClient;
            // Options are read once, so a later change to IdentityUrl is not seen by an existing
            // instance.
            _identityUrl = options.Value.IdentityUrl + "/api";
        }

        /// <summary>
        /// The fallback is null, so a failed status reaches the caller as a null user rather than
        /// an exception.
        /// </summary>
        public Task<UserModel> GetUserAsync(Guid userId) => GetAsync<UserModel>($"{_identityUrl}/users/{userId}", null);

        public Task<List<UserModel>> GetUsersAsync(List<Guid> userIds) => PostAsync(_identityUrl + "/users/list", userIds, new List<UserModel>());

        /// <summary>
        /// The anonymous object serializes to JSON properties named LocationIds and UserIds, and
        /// userType goes into the path as its enum name.
        /// </summary>
        public Task<List<UserModel>> GetAllUsersInLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, IEnumerable<Guid> userIds) =>
            PostAsync($"{_identityUrl}/users/{userType}/locations", new { LocationIds = locationIds, UserIds = userIds }, new List<UserModel>());

        public Task<List<UserModel>> GetAllUsersWithChildLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, IEnumerable<Guid> userIds) =>
            PostAsync($"{_identityUrl}/users/{userType}/locations/children", new { LocationIds = locationIds, UserIds = userIds }, new List<UserModel>());

        /// <summary>
        /// The await is needed because Task&lt;List&lt;UserModel&gt;&gt; does not convert to
        /// Task&lt;IReadOnlyList&lt;UserModel&gt;&gt;, while the awaited List does convert to
        /// IReadOnlyList. The default search is sent as an empty string.
        /// </summary>
        public async Task<IReadOnlyList<UserModel>> GetAllUsersInLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, string search = "") =>
            await PostAsync($"{_identityUrl}/users/{userType}/locations/search", new { LocationIds = locationIds, Search = search }, new List<UserModel>());

        /// <summary>
        /// The bool is interpolated as "True" or "False", and the excluded ids form the whole JSON
        /// body as an array.
        /// </summary>
        public Task<List<UserModel>> GetAllUsersExcludedAsync(UserType filter, bool activeOnly, List<Guid> excludedUserIds) =>
            PostAsync($"{_identityUrl}/users/{filter}/excluded?activeOnly={activeOnly}", excludedUserIds, new List<UserModel>());

        /// <summary>
        /// Search is URL-escaped, and null becomes empty, so "a b" is sent as "a%20b". A failed
        /// status yields an empty PagingModel rather than null.
        /// </summary>
        public Task<PagingModel<UserRequestQuotaModel>> GetSupervisedUsers(int page, int items, string search, UserQuotaColumns sort, SortDirection direction) =>
            GetAsync($"{_identityUrl}/users/supervised?page={page}&items={items}&search={Uri.EscapeDataString(search ?? "")}&sort={sort}&direction={direction}",
                new PagingModel<UserRequestQuotaModel>());

        /// <summary>
        /// As with GetUserAsync, a failed status returns null.
        /// </summary>
        public Task<UserDetails> GetUserDetails(Guid userId, UserTypeEnum type) => GetAsync<UserDetails>($"{_identityUrl}/users/{userId}/details/{type}", null);

        public Task<List<UserLocationDto>> GetStaffLocations(List<Guid> userIds) => PostAsync(_identityUrl + "/staff/locations", userIds, new List<UserLocationDto>());

        /// <summary>
        /// A failed status returns 0, so callers cannot tell a failure apart from an id of 0.
        /// </summary>
        public Task<int> GetModuleApplicationId(string hexCode) => GetAsync($"{_identityUrl}/modules/{hexCode}/id", 0);

        public Task<List<GroupDto>> GetGroupByIds(IEnumerable<Guid> groupIds) => PostAsync(_identityUrl + "/groups", groupIds, new List<GroupDto>());

        /// <summary>
        /// Returns group ids rather than group models, and an empty list on failure.
        /// </summary>
        public Task<List<Guid>> GetGroupsByInmateIds(List<Guid> inmateIds) => PostAsync(_identityUrl + "/groups/inmates", inmateIds, new List<Guid>());

        public Task<List<string>> GetGroupNames(IEnumerable<Guid> groupIds) => PostAsync(_identityUrl + "/groups/names", groupIds, new List<string>());

        public Task<List<GroupDto>> GetStaffGroups(IEnumerable<Guid> groupIds) => PostAsync(_identityUrl + "/groups/staff", groupIds, new List<GroupDto>());

        public Task<List<Guid>> GetGroupIdsInLocations(List<Guid> locationIds) => PostAsync(_identityUrl + "/groups/locations", locationIds, new List<Guid>());

        /// <summary>
        /// Answers for the calling user, whose token HttpClientAuthorizationDelegatingHandler forwards.
        /// </summary>
        public Task<bool> CheckStaffInDistributionGroup(Guid distributionGroupId) =>
            GetAsync($"{_identityUrl}/distributiongroups/{distributionGroupId}/staff", false);

        public Task<List<GroupDto>> GetDistGroupsName(IEnumerable<Guid> groupIds, bool ignoreQueryFilter) =>
            PostAsync($"{_identityUrl}/distributiongroups/names?ignoreQueryFilter={ignoreQueryFilter}", groupIds, new List<GroupDto>());

        /// <summary>
        /// Needs no signed-in user, so it also serves calls made outside an HTTP request.
        /// </summary>
        public Task<List<GroupDto>> GetDistGroupsNameAnon(IEnumerable<Guid> groupIds) =>
            PostAsync(_identityUrl + "/distributiongroups/names/anonymous", groupIds, new List<GroupDto>());

        /// <summary>
        /// Only this call and CheckStaffInDistributionGroup use GET among the distribution group
        /// lookups. The others post their ids in the body.
        /// </summary>
        public Task<List<Guid>> GetDistGroupsByLocationId(Guid locationId) =>
            GetAsync($"{_identityUrl}/distributiongroups/location/{locationId}", new List<Guid>());

        public Task<List<Guid>> GetInmateIdsInDistributionGroups(List<Guid> groupIds) =>
            PostAsync(_identityUrl + "/distributiongroups/inmates", groupIds, new List<Guid>());

        public Task<List<DistributionGroup>> GetDistGroupByLocations(List<Guid> locationIds) =>
            PostAsync(_identityUrl + "/distributiongroups/locations", locationIds, new List<DistributionGroup>());

        /// <summary>
        /// Only the status code is checked. A transport failure or timeout from HttpClient still
        /// propagates as an exception.
        /// </summary>
        private async Task<T> GetAsync<T>(string url, T fallback) => await ReadAsync(await _httpClient.GetAsync(url), fallback);

        private async Task<T> PostAsync<T>(string url, object body, T fallback)
        {
            // The body uses default serializer settings, so property names keep the C# casing of
            // the model or anonymous type.
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return await ReadAsync(await _httpClient.PostAsync(url, content), fallback);
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response, T fallback)
        {
            // The body is read before the status is checked. This read happens even on failure,
            // when the text is discarded.
            string result = await response.Content.ReadAsStringAsync();

            // As in LocationsService, a non-success status yields the fallback (an empty list, or null for a
            // single model) rather than an exception.
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<T>(result) : fallback;
        }
    }
}
