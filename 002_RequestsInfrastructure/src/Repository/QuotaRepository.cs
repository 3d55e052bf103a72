/*
 * Reads, updates and adds per-user request quota rows on one shared database context, which is
 * also exposed as the unit of work. Update and create only stage changes in the context, so
 * nothing is written until the caller saves through UnitOfWork.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class QuotaRepository: IQuotaRepository
    {
        private readonly RequestsContext _context;
        public IUnitOfWork UnitOfWork { get { return _context; } }

        public QuotaRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }


        public async Task<UserRequestQuota> GetUserRequestQuotaAsync(Guid userId, bool isIgnoreQueryFilters = false)
        {
            IQueryable<UserRequestQuota> query = _context.RequestQuotas;
            // When set, any global query filters configured for quotas are skipped, so rows they
            // would hide can still be found.
            if (isIgnoreQueryFilters)
            {
                query = _context.RequestQuotas.IgnoreQueryFilters();
            }

            // Returns null when the user has none.
            return await query.FirstOrDefaultAsync(r => r.UserId == userId);
        }


        /// <summary>
        /// Attaches the entity and marks it modified, so its values are written on the next save.
        /// </summary>
        public void UpdateRequestQuota(UserRequestQuota entity) => _context.Update(entity);


        public async Task<Guid> CreateRequestQuota(UserRequestQuota entity)
        {
            await _context.RequestQuotas.AddAsync(entity);
            // Returns the caller-supplied UserId, which is known before any save.
            return entity.UserId;
        }

    }
}
