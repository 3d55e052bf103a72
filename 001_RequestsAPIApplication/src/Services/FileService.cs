/*
 * Returns the supported file types by passing the call straight to the injected file repository,
 * adding no caching, filtering or copying of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.API.Application.Abstractions;
using Requests.Infrastructure.Abstractions;

namespace Requests.API.Application.Services
{
    public class FileService : IFileService
    {
        private readonly IFileRepository _fileRepository;

        public FileService(IFileRepository fileRepository)
        {
            _fileRepository = fileRepository;
        }

        public async Task<List<string>> GetSupportedFileTypes()
        {
            return await _fileRepository.GetSupportedFileTypes();
        }
    }
}
