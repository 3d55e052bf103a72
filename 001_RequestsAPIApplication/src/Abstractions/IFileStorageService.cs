using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface IFileStorageService
    {
        Task<HttpResponseMessage> GetFileV2(Guid fileId);
        Task DeleteFiles(List<Guid> fileIds);
    }
}
