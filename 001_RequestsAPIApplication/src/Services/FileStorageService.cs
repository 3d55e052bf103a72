/*
 * Talks to a file storage HTTP service through the injected HttpClient, either fetching one file
 * by id or requesting deletion of a batch of files. Both calls build their address from a base URL
 * that is read once at construction from the FileStorageV2Url configuration key.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Useful hints on using HttpClient: https://stackoverflow.com/questions/45808021/correct-use-of-net-core-http-client
    /// </summary>
    public class FileStorageService : IFileStorageService
    {
        private readonly HttpClient _httpClient;
        private readonly string _fileUrl;

        public FileStorageService(HttpClient httpClient, IConfiguration config)
        {
            _httpClient = httpClient;
            _fileUrl = config.GetValue<string>("FileStorageV2Url");
        }

        public async Task<HttpResponseMessage> GetFileV2(Guid fileId)
        {
            // The base URL is used as configured, so a trailing slash on it would produce a double
            // slash before "api".
            var uri = $"{_fileUrl}/api/file/{fileId}";

            // The caller receives the raw response and must read it and dispose of it.
            return await _httpClient.GetAsync(uri);
        }

        public async Task DeleteFiles(List<Guid> fileIds)
        {
            var uri = _fileUrl + "/api/file/data/deletion/file";
            // Newtonsoft.Json writes the ids as a JSON array of GUID strings, which is sent as the
            // POST body.
            var httpContent = new StringContent(JsonConvert.SerializeObject(fileIds), Encoding.UTF8, "application/json");
            await _httpClient.PostAsync(uri, httpContent);
        }
    }
}
