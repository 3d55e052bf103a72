using System;
using Requests.Infrastructure.Entities;
using System.Linq;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Data access for status changes; changes are saved through the unit of work.
    /// </summary>
    public interface IStatusChangeRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Task<StatusChange> GetAsync(Guid Id);

        /// <summary>
        /// The returned query is not executed until enumerated, so callers can narrow it first.
        /// </summary>
        IQueryable<StatusChange> GetStatusChanges(Guid requestId);

        Task<Guid> Create(StatusChange entity);

        void Update(StatusChange entity);

        void Delete(StatusChange entity);

        /// <summary>
        /// Get the original values of an entity before any changes made.
        /// </summary>
        T OriginalValues<T>(T t) where T : class;

        /// <summary>
        /// Get the current value of the changes made for the entity. 
        /// </summary>
        T CurrentValues<T>(T t) where T : class;
    }
}
