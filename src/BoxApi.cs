/*
 * Gives the plug-in its Box operations: listing child folders, finding a file by name, uploading,
 * creating a shared link, deleting, reading the current user, and choosing a default upload
 * folder. Each operation asks the auth helper for its client at the time of the call, so the
 * session the helper holds then is the one used. Lookups fetch a folder's whole listing and filter
 * it in memory. Setting up the TechSmith folder is the only step that writes to the preferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Box.Authentication;
using Box.V2.Exceptions;
using Box.V2.Models;
using PluginCommon.Utils;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace Box
{
    /// <summary>
    /// The signed-in account's folders and files, through the client that the auth helper holds.
    /// </summary>
    internal sealed class BoxApi : IBox
    {
        // Box takes upload sessions only for files of this size or more.
        private const long _minimumSessionSize = 20000000;
        private const string _techsmithFolderName = "TechSmith";

        private readonly IAuthHelper _authHelper;
        private readonly IPreferencesManager<Preferences> _prefManager;

        public BoxApi(IAuthHelper authHelper, IPreferencesManager<Preferences> prefManager)
        {
            _authHelper = authHelper;
            _prefManager = prefManager;
        }

        public async Task<IEnumerable<BoxItem>> GetChildFoldersAsync(string parentFolderId)
        {
            // The type must be exactly "folder", so files are dropped. The filter is lazy and runs
            // again each time the result is enumerated.
            return (await GetItemsAsync(parentFolderId)).Where(item => item.Type == "folder");
        }

        public Task<BoxItem> DoesFileExistAsync(string fileName, string parentFolderId)
        {
            // Gives the first file whose name matches without regard to case, or null when there
            // is none. A folder with the same name does not count as a match.
            return FindItemAsync("file", fileName, parentFolderId);
        }

        public Task<BoxFolder> GetBoxFolderAsync(string folderId)
        {
            return _authHelper.GetClient().FoldersManager.GetInformationAsync(folderId);
        }

        public async Task<string> CreateSharedLinkAsync(string fileId)
        {
            var sharedLinkRequest = new BoxSharedLinkRequest { Access = BoxSharedLinkAccessType.open };
            var file = await _authHelper.GetClient().FilesManager.CreateSharedLinkAsync(fileId, sharedLinkRequest);
            // Open access lets anyone who holds the URL reach the file; the URL is read from the
            // file record the call returns.
            return file.SharedLink.Url;
        }

        public Task<BoxUser> GetUserInformationAsync()
        {
            return _authHelper.GetClient().UsersManager.GetCurrentUserInformationAsync();
        }

        /// <summary>
        /// A large file goes up part by part through an upload session, reporting progress up to 95.
        /// </summary>
        public async Task<BoxFile> UploadFileAsync(FileMetadata fileMetaData, Stream fileStream, string fileName, string parentFolderId,
            IOutputListener listener, CancellationToken token)
        {
            var filesManager = _authHelper.GetClient().FilesManager;
            var fileSize = fileStream.Length;
            // A file below 20,000,000 bytes goes up in a single request, with no progress reports
            // and no cancellation check. A file of exactly 20,000,000 bytes or more takes the
            // session path.
            if (fileSize < _minimumSessionSize)
            {
                var fileRequest = new BoxFileRequest { Name = fileName, Parent = new BoxRequestEntity { Id = parentFolderId } };
                return await filesManager.UploadAsync(fileRequest, fileStream);
            }

            var session = await filesManager.CreateUploadSessionAsync(
                new BoxFileUploadSessionRequest { FolderId = parentFolderId, FileSize = fileSize, FileName = fileName });
            var parts = new List<BoxSessionPartInfo>();
            // The service sets the part size. For example, a 20,000,000-byte file with
            // 8,388,608-byte parts sends parts at offsets 0, 8,388,608 and 16,777,216, and the
            // last part is 3,222,784 bytes.
            for (long offset = 0; offset < fileSize; offset += session.PartSize)
            {
                // Cancellation is checked only before each part, because the token is not passed
                // to the part upload itself.
                token.ThrowIfCancellationRequested();
                using (var part = StreamHelper.GetFilePart(fileStream, session.PartSize, offset))
                {
                    var sha = StreamHelper.GetSha1Hash(part);
                    // The part is rewound after hashing so that the upload sends it from its first
                    // byte.
                    part.Position = 0;
                    var uploaded = await filesManager.UploadPartAsync(new Uri(session.SessionEndpoints.UploadPart), sha, offset, fileSize, part);
                    parts.Add(uploaded.Part);
                    // Progress maps the bytes sent onto 0 to 95. After the first 8,388,608 of
                    // 20,000,000 bytes it reports 8,388,608 × 95 / 20,000,000 = 39, rounded down.
                    // The product is computed as a long, so large files do not overflow it.
                    listener.ReportOutputProgress((int)((offset + part.Length) * 95 / fileSize), 0);
                }
            }

            // The commit sends the parts in the order they were uploaded, together with a hash
            // taken over the whole file stream.
            return await filesManager.CommitSessionAsync(new Uri(session.SessionEndpoints.Commit),
                StreamHelper.GetSha1Hash(fileStream), new BoxSessionParts(parts));
        }

        public Task<bool> DeleteFileAsync(string fileId)
        {
            return _authHelper.GetClient().FilesManager.DeleteAsync(fileId);
        }

        /// <summary>
        /// Selects the TechSmith folder in the root, creating it when there is none.
        /// </summary>
        public async Task<bool> CreateAndSelectTechsmithFolderAsync()
        {
            try
            {
                // Folder id "0" is the account root. Because the lookup ignores case, an existing
                // folder named "techsmith" is chosen rather than a second one being created.
                var folder = await FindItemAsync("folder", _techsmithFolderName, "0");
                if (folder == null)
                {
                    var folderRequest = new BoxFolderRequest { Name = _techsmithFolderName, Parent = new BoxRequestEntity { Id = "0" } };
                    folder = await _authHelper.GetClient().FoldersManager.CreateAsync(folderRequest);
                }

                // The preferences change only after a folder has been found or created, and they
                // are saved at once.
                _prefManager.Preferences.UploadFolderId = folder.Id;
                _prefManager.Preferences.UploadFolderName = folder.Name;
                _prefManager.Write();
                return true;
            }
            catch (BoxException)
            {
                // Only Box errors are turned into false; any other exception reaches the caller.
                return false;
            }
        }

        /// <summary>
        /// Names compare without regard to case, as Box compares them.
        /// </summary>
        private async Task<BoxItem> FindItemAsync(string type, string name, string folderId)
        {
            // Returns the first match in listing order, or null when nothing matches.
            return (await GetItemsAsync(folderId)).FirstOrDefault(item =>
                item.Type == type && string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private async Task<List<BoxItem>> GetItemsAsync(string folderId)
        {
            // Auto-pagination keeps requesting pages of up to 1000 items until every entry is in
            // one list, so a large folder costs several requests on each lookup.
            var items = await _authHelper.GetClient().FoldersManager.GetFolderItemsAsync(folderId, 1000, autoPaginate: true);
            return items.Entries;
        }
    }
}
