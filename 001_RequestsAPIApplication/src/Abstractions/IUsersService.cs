/*
 * Declares user and group lookups. These cover single and bulk user fetches, users by location
 * with or without child locations, and queries on distribution and staff groups. They also cover
 * paging of supervised users' quotas, staff locations and a module id lookup by hex code. All
 * members are asynchronous. Two user-type enums appear: UserType from this namespace for location
 * queries and UserTypeEnum for GetUserDetails, and their numbering differs.
 */
using Requests.API.Application.Models;
using Requests.API.Application.Models.Enums;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface IUsersService
    {
        Task<UserModel> GetUserAsync(Guid userId);
        Task<List<UserModel>> GetUsersAsync(List<Guid> userIds);
        /// <summary>
        /// This overload takes explicit user ids and returns a mutable List; the later overload
        /// takes a search string that defaults to empty and returns an IReadOnlyList.
        /// </summary>
        Task<List<UserModel>> GetAllUsersInLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, IEnumerable<Guid> userIds);
        Task<List<UserModel>> GetAllUsersWithChildLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, IEnumerable<Guid> userIds);
        Task<List<Guid>> GetGroupsByInmateIds(List<Guid> inmateIds);
        Task<List<string>> GetGroupNames(IEnumerable<Guid> groupIds);
        Task<bool> CheckStaffInDistributionGroup(Guid distributionGroupId);
        /// <summary>
        /// Takes the ids of the users to exclude. activeOnly narrows the result.
        /// </summary>
        Task<List<UserModel>> GetAllUsersExcludedAsync(UserType filter, bool activeOnly, List<Guid> excludedUserIds);
        Task<List<GroupDto>> GetGroupByIds(IEnumerable<Guid> groupIds);
        /// <summary>
        /// ignoreQueryFilter defaults to false.
        /// </summary>
        Task<List<GroupDto>> GetDistGroupsName(IEnumerable<Guid> groupIds, bool ignoreQueryFilter = false);
        Task<List<GroupDto>> GetDistGroupsNameAnon(IEnumerable<Guid> groupIds);
        Task<List<GroupDto>> GetStaffGroups(IEnumerable<Guid> groupIds);
        /// <summary>
        /// Defaults to page 1 and 10 items, sorted by given names in ascending order.
        /// </summary>
        Task<PagingModel<UserRequestQuotaModel>> GetSupervisedUsers(int page = 1, int items = 10, string search = "",
            UserQuotaColumns sort = UserQuotaColumns.GivenNames, SortDirection direction = SortDirection.Ascending);
        Task<UserDetails> GetUserDetails(Guid userId, UserTypeEnum type);
        Task<int> GetModuleApplicationId (string hexCode);
        Task<List<UserLocationDto>> GetStaffLocations (List<Guid> userIds);
        Task<List<Guid>> GetDistGroupsByLocationId(Guid locationId);
        Task<List<Guid>> GetInmateIdsInDistributionGroups(List<Guid> groupIds);
        /// <summary>
        /// A call with only a type and locations resolves here, because search has a default and
        /// the other overload requires userIds.
        /// </summary>
        Task<IReadOnlyList<UserModel>> GetAllUsersInLocationsAsync(UserType userType, IEnumerable<Guid> locationIds, string search = "");
        Task<List<DistributionGroup>> GetDistGroupByLocations (List<Guid> locationIds);
        Task<List<Guid>> GetGroupIdsInLocations(List<Guid> locationIds);
    }
}
