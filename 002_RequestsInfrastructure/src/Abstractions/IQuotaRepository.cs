using System;
using System.Threading.Tasks;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Per-user request quotas; changes are saved through the unit of work.
    /// </summary>
    public interface IQuotaRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Task<UserRequestQuota> GetUserRequestQuotaAsync(Guid userId, bool isIgnoreQueryFilters = false);

        void UpdateRequestQuota(UserRequestQuota entity);

        Task<Guid> CreateRequestQuota(UserRequestQuota entity);
    }
}
