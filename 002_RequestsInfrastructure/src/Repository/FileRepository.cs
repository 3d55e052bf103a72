/*
 * Reads the supported file extensions from the requests database context and returns one string
 * per stored row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;

namespace Requests.Infrastructure.Repository
{
    public class FileRepository : IFileRepository
    {
        private readonly RequestsContext _context;

        public FileRepository(RequestsContext requestsContext)
        {
            _context = requestsContext;
        }


        public async Task<List<string>> GetSupportedFileTypes()
        {
            // The projection runs in the database, so only the Extension column is fetched, and
            // with no OrderBy the rows come in whatever order the store returns them.
            return await _context.SupportedFileTypes.Select(x=> x.Extension).ToListAsync();
        }
    }
}
