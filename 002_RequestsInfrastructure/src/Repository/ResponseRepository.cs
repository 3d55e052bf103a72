/*
 * Reads and stages changes to Response entities on the shared RequestsContext. Reads take two
 * paths: GetAsync returns a tracked entity, while both GetResponses overloads return untracked,
 * deferred queries. Create, Update and Delete only mark entities in the context, so they reach the
 * database only when the context exposed as UnitOfWork saves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class ResponseRepository : IResponseRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public ResponseRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<Response> GetAsync(Guid responseId)
        {
            return await
                _context.Responses.FirstOrDefaultAsync(x => x.ResponseId == responseId);
        }
        
        /// <summary>
        /// AsNoTracking means edits to these results are not saved unless the entity is passed to
        /// Update.
        /// </summary>
        public IQueryable<Response> GetResponses(Guid requestId)
        {
            return _context.Responses
                .Where(x => x.RequestId == requestId)
                .AsNoTracking();
        }
        
        public async Task<Guid> Create(Response entity)
        {
            await _context.Responses.AddAsync(entity);

            // Returns whatever ResponseId holds once the entity is tracked, before anything is
            // written.
            return entity.ResponseId;
        }

        public void Update(Response entity)
        {
            _context.Update(entity);
        }

        public void Delete(Response entity)
        {
            _context.Remove(entity);
        }

        /// <summary>
        /// ToObject builds a new instance from the values the context recorded for the entity, so
        /// the caller can compare it with CurrentValues before saving.
        /// </summary>
        public T OriginalValues<T>(T t) where T : class
        {
            return _context.Entry(t).OriginalValues.ToObject() as T;
        }

        public T CurrentValues<T>(T t) where T : class
        {
            return _context.Entry(t).CurrentValues.ToObject() as T;
        }

        /// <summary>
        /// Unfiltered and deferred: the query runs only when the caller enumerates it.
        /// </summary>
        public IQueryable<Response> GetResponses()
        {
            return _context.Responses
                .AsNoTracking();
        }
    }
}
