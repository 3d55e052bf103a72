using System;
using Requests.Infrastructure.Entities;
using System.Linq;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Read access to statuses; there are no create or delete members.
    /// </summary>
    public interface IStatusRepository
    {
    	IUnitOfWork UnitOfWork { get; }

        Task<Status> GetOpenStatus();

        IQueryable<Status> GetStatuses();

        /// <summary>
        /// Get the original values of an entity before any changes made.
        /// </summary>
        T OriginalValues<T>(T t) where T : class;

        /// <summary>
        /// Get the current value of the changes made for the entity. 
        /// </summary>
        T CurrentValues<T>(T t) where T : class;

        /// <summary>
        /// Synchronous lookup, unlike the async getters on the other repositories.
        /// </summary>
        Status Get(Guid statusId);
    }
}
