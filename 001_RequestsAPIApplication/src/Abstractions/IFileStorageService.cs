/*
 * Contract for deleting stored files by their ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface IFileStorageService
    {
        Task DeleteFiles(List<Guid> fileIds);
    }
}
