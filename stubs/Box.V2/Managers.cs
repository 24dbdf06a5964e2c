// Stand-in for Box's .NET SDK (Box.V2.Managers): the folder, file and user calls of the Box REST API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Box.V2.Models;

namespace Box.V2.Managers
{
    public sealed class BoxFoldersManager
    {
        private readonly BoxService _service;

        internal BoxFoldersManager(BoxService service)
        {
            _service = service;
        }

        /// <summary>
        /// With autoPaginate, it asks for the following pages until it holds all the items.
        /// </summary>
        public async Task<BoxCollection<BoxItem>> GetFolderItemsAsync(string id, int limit, int offset = 0,
            IEnumerable<string> fields = null, bool autoPaginate = false)
        {
            // This stub ignores the fields argument, so items come back with only the fields the
            // service sends. The SDK passes fields to the service as a query parameter.
            var items = await GetPageAsync(id, limit, offset).ConfigureAwait(false);
            while (autoPaginate && offset + items.Entries.Count < items.TotalCount)
            {
                var page = await GetPageAsync(id, limit, offset + items.Entries.Count).ConfigureAwait(false);
                if (page.Entries.Count == 0)
                {
                    break;
                }

                items.Entries.AddRange(page.Entries);
            }

            return items;
        }

        public Task<BoxFolder> GetInformationAsync(string id)
        {
            return _service.SendAsync<BoxFolder>(HttpMethod.Get, "2.0/folders/" + Uri.EscapeDataString(id));
        }

        public Task<BoxFolder> CreateAsync(BoxFolderRequest folderRequest)
        {
            return _service.SendAsync<BoxFolder>(HttpMethod.Post, "2.0/folders", folderRequest);
        }

        private Task<BoxCollection<BoxItem>> GetPageAsync(string id, int limit, int offset)
        {
            return _service.SendAsync<BoxCollection<BoxItem>>(HttpMethod.Get, string.Format(CultureInfo.InvariantCulture,
                "2.0/folders/{0}/items?limit={1}&offset={2}", Uri.EscapeDataString(id), limit, offset));
        }
    }

    public sealed class BoxFilesManager
    {
        private readonly BoxService _service;

        internal BoxFilesManager(BoxService service)
        {
            _service = service;
        }

        public async Task<BoxFile> UploadAsync(BoxFileRequest fileRequest, Stream stream)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(JsonSerializer.Serialize(fileRequest, BoxService.Json)), "attributes");
            content.Add(new StreamContent(stream), "file", fileRequest.Name);
            var request = new HttpRequestMessage(HttpMethod.Post, _service.UriOf("api/2.0/files/content")) { Content = content };
            var files = await _service.SendAsync<BoxCollection<BoxFile>>(request).ConfigureAwait(false);
            return files.Entries[0];
        }

        public Task<BoxFileUploadSession> CreateUploadSessionAsync(BoxFileUploadSessionRequest uploadSessionRequest)
        {
            return _service.SendAsync<BoxFileUploadSession>(HttpMethod.Post, "api/2.0/files/upload_sessions", uploadSessionRequest);
        }

        public Task<BoxUploadPartResponse> UploadPartAsync(Uri uploadPartUri, string sha, long partStartOffsetInBytes,
            long sizeOfOriginalFileInBytes, Stream stream)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentRange = new ContentRangeHeaderValue(partStartOffsetInBytes,
                partStartOffsetInBytes + stream.Length - 1, sizeOfOriginalFileInBytes);
            var request = new HttpRequestMessage(HttpMethod.Put, uploadPartUri) { Content = content };
            request.Headers.Add("Digest", "sha=" + sha);
            return _service.SendAsync<BoxUploadPartResponse>(request);
        }

        public async Task<BoxFile> CommitSessionAsync(Uri commitSessionUrl, string sha, BoxSessionParts sessionPartsInfo)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, commitSessionUrl)
            {
                Content = JsonContent.Create(sessionPartsInfo, options: BoxService.Json)
            };
            request.Headers.Add("Digest", "sha=" + sha);
            var files = await _service.SendAsync<BoxCollection<BoxFile>>(request).ConfigureAwait(false);
            return files.Entries[0];
        }

        public Task<BoxFile> CreateSharedLinkAsync(string id, BoxSharedLinkRequest sharedLinkRequest)
        {
            return _service.SendAsync<BoxFile>(HttpMethod.Put, "2.0/files/" + Uri.EscapeDataString(id) + "?fields=shared_link",
                new { SharedLink = sharedLinkRequest });
        }

        public async Task<bool> DeleteAsync(string id)
        {
            await _service.SendAsync<object>(HttpMethod.Delete, "2.0/files/" + Uri.EscapeDataString(id)).ConfigureAwait(false);
            return true;
        }
    }

    public sealed class BoxUsersManager
    {
        private readonly BoxService _service;

        internal BoxUsersManager(BoxService service)
        {
            _service = service;
        }

        public Task<BoxUser> GetCurrentUserInformationAsync()
        {
            return _service.SendAsync<BoxUser>(HttpMethod.Get, "2.0/users/me");
        }
    }
}
