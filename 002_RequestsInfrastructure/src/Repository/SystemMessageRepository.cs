/*
 * Looks up a single SystemMessage by its integer trigger on RequestsContext.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class SystemMessageRepository : ISystemMessageRepository
    {
        private readonly RequestsContext _context;

        public SystemMessageRepository(RequestsContext requestsContext)
        {
            _context = requestsContext;
        }

        /// <summary>
        /// Returns the query task directly without awaiting it. The result is null when no message
        /// has that trigger.
        /// </summary>
        public Task<SystemMessage> GetSystemMessage(int trigger)
        {
            return _context.SystemMessages.FirstOrDefaultAsync(x => x.Trigger == trigger);
        }
    }
}
