/*
 * Lists the allowed upload file types as strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    public interface IFileRepository
    {
        Task<List<string>> GetSupportedFileTypes();
    }
}
