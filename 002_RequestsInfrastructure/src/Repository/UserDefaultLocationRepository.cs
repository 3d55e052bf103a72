/*
 * Finds, adds and updates a user's default location on RequestsContext. Add and Update only stage
 * changes, which persist when the context exposed as UnitOfWork saves.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class UserDefaultLocationRepository : IUserDefaultLocationRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public UserDefaultLocationRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Takes the first row for the user, so if several rows exist the others are ignored.
        /// Returns null when the user has none.
        /// </summary>
        public async Task<UserDefaultLocation> GetByUserIdAsync(Guid userId)
        {
            return await
                _context.UserDefaultLocations.FirstOrDefaultAsync(x => x.UserId == userId);
        }

        public void Add(UserDefaultLocation entity)
        {
            _context.UserDefaultLocations.Add(entity);
        }

        public void Update(UserDefaultLocation entity)
        {
            // Marks the entity modified, attaching it first if untracked, so every property is
            // written on save.
            _context.UserDefaultLocations.Update(entity);
        }
    }
}
