/*
 * Manages per-user request quotas. Listing takes a page of supervised users from the users service
 * and attaches each user's quota and frequency from the requests repository. Create, update and
 * delete work on one UserRequestQuota row through the quota repository and commit with
 * SaveEntitiesAsync. A delete only flags the row, and CreateOrUpdateUserQuota reuses that row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Enums;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Per-user request quotas; a deleted quota is kept with IsDeleted set, and a later update revives it.
    /// </summary>
    public class QuotaService : IQuotaService
    {
        private readonly IQuotaRepository _quotaRepository;
        private readonly IRequestsRepository _requestsRepository;
        private readonly IUsersService _usersService;
        private readonly IStringResourceService _stringResourceService;

        public QuotaService(IQuotaRepository quotaRepository, IRequestsRepository requestsRepository, IUsersService usersService, IStringResourceService stringResourceService)
        {
            _quotaRepository = quotaRepository;
            _requestsRepository = requestsRepository;
            _usersService = usersService;
            _stringResourceService = stringResourceService;
        }

        public async Task<PagingModel<UserRequestQuotaModel>> GetSupervisedUsersWithQuota(Guid staffId, int page, int items, string search, UserQuotaColumns sort, SortDirection direction)
        {
            // Paging, search and sorting are all done by the users service; quotas are then looked
            // up only for the users on this page.
            var users = await _usersService.GetSupervisedUsers(page, items, search, sort, direction);
            // One repository call for all of the page's user ids rather than one per user.
            var quotas = await _requestsRepository.GetUserRequestQuotas(users.Results.Select(u => u.UserId).ToList());
            foreach (var user in users.Results)
            {
                // A user with no quota row gets null Quota and Frequency; if several rows match,
                // the first one found is used.
                var quota = quotas.FirstOrDefault(q => q.UserId == user.UserId);
                user.Quota = quota?.Quota;
                user.Frequency = quota?.Frequency;
            }

            return users;
        }

        public async Task<bool> CreateOrUpdateUserQuota(UpdateRequestQuotaModel model, Guid staffId)
        {
            // Only Frequency is checked here; Quota is stored as given.
            if (!model.Frequency.HasValue)
            {
                throw new BadRequestException(_stringResourceService.GetResource().GetLocalizedString("Quota frequency is required"));
            }

            // Passes true here, unlike the call in DeleteUserQuota. Together with the else branch
            // clearing IsDeleted, this lets an existing flagged row be reused instead of adding a
            // second row for the user.
            var quota = await _quotaRepository.GetUserRequestQuotaAsync(model.UserId, true);
            if (quota == null)
            {
                await _quotaRepository.CreateRequestQuota(new UserRequestQuota { Id = Guid.NewGuid(), UserId = model.UserId, Quota = model.Quota, Frequency = model.Frequency });
            }
            else
            {
                quota.Quota = model.Quota;
                quota.Frequency = model.Frequency;
                // Clearing IsDeleted brings a previously deleted quota back into use with the new
                // values.
                quota.IsDeleted = false;
                _quotaRepository.UpdateRequestQuota(quota);
            }

            return await _quotaRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> DeleteUserQuota(Guid userId, Guid staffId)
        {
            // Throws NotFoundException when the repository returns no quota for the user.
            var quota = await _quotaRepository.GetUserRequestQuotaAsync(userId)
                ?? throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("No request quota for user"));
            quota.IsDeleted = true;
            _quotaRepository.UpdateRequestQuota(quota);
            return await _quotaRepository.UnitOfWork.SaveEntitiesAsync();
        }
    }
}
