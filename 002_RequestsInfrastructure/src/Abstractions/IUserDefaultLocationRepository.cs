/*
 * Reads a user's default location by user id and adds or updates it; saving is reached through the
 * UnitOfWork property.
 */
using System;
using Requests.Infrastructure.Entities;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    public interface IUserDefaultLocationRepository
    {

        IUnitOfWork UnitOfWork { get; }

        Task<UserDefaultLocation> GetByUserIdAsync(Guid userId);
        void Add(UserDefaultLocation entity);
        void Update(UserDefaultLocation entity);
    }
}
