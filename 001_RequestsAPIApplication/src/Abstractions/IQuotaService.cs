/*
 * Contract for per-user request quotas. It returns a page of supervised users with their quota and
 * frequency, and it creates, updates or deletes one user's quota for a staff member.
 */
using System;
using System.Threading.Tasks;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Enums;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Abstractions
{
    public interface IQuotaService
    {
        Task<PagingModel<UserRequestQuotaModel>> GetSupervisedUsersWithQuota(Guid staffId, int page, int items, string search, UserQuotaColumns sort, SortDirection direction);
        Task<bool> CreateOrUpdateUserQuota(UpdateRequestQuotaModel model, Guid staffId);
        Task<bool> DeleteUserQuota(Guid userId, Guid staffId);
    }
}
