/*
 * Commits pending changes in async and blocking forms; one pair returns int, the other bool, and
 * async forms take an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    public interface IUnitOfWork
    {
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> SaveEntitiesAsync(CancellationToken cancellationToken = default(CancellationToken));
        int SaveChanges();
        bool SaveEntities();
    }
}
