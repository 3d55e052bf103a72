using System;
using Requests.Infrastructure.Entities;
using System.Linq;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Data access for responses to requests; changes are saved through the unit of work.
    /// </summary>
    public interface IResponseRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Task<Response> GetAsync(Guid responseId);

        /// <summary>
        /// Responses for one request, not yet executed, so callers can add filters.
        /// </summary>
        IQueryable<Response> GetResponses(Guid requestId);

        Task<Guid> Create(Response entity);

        void Update(Response entity);

        void Delete(Response entity);

        /// <summary>
        /// Get the original values of an entity before any changes made.
        /// </summary>
        T OriginalValues<T>(T t) where T : class;

        /// <summary>
        /// Get the current value of the changes made for the entity. 
        /// </summary>
        T CurrentValues<T>(T t) where T : class;

        IQueryable<Response> GetResponses();
    }
}
