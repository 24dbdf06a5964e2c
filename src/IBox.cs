/*
 * Declares the Box operations the plugin relies on: listing child folders, reading a folder,
 * finding a file by name within a parent, sharing, uploading and deleting files, reading the
 * current user, and creating and selecting a folder.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace Box
{
    internal interface IBox
    {
        Task<System.Collections.Generic.IEnumerable<BoxItem>> GetChildFoldersAsync(string parentFolderId);
        Task<BoxItem> DoesFileExistAsync(string fileName, string parentFolderId);
        Task<BoxFolder> GetBoxFolderAsync(string folderId);
        Task<string> CreateSharedLinkAsync(string fileId);
        Task<BoxUser> GetUserInformationAsync();
        /// <summary>
        /// Upload takes a listener for progress and a token for cancellation.
        /// </summary>
        Task<BoxFile> UploadFileAsync(FileMetadata fileMetaData, Stream fileStream, string fileName, string parentFolderId,
            IOutputListener listener, CancellationToken token);
        Task<bool> DeleteFileAsync(string fileId);
        Task<bool> CreateAndSelectTechsmithFolderAsync();
    }
}
