/*
 * Contract for fetching the supported file types as a list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface IFileService
    {
        Task<List<string>> GetSupportedFileTypes();
    }
}
