/*
 * Declares the Box storage operations the plugin uses: folder listing and lookup, checking for a
 * named file in a folder, shared links, current user info, uploads with progress reporting and
 * cancellation, deletion, and creating and selecting a folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace Box.Interfaces
{
	public interface IBox
	{
		Task<IEnumerable<BoxItem>> GetChildFoldersAsync(string parentFolderId);
		Task<BoxItem> DoesFileExist(string fileName, string parentFolderId);
		Task<BoxFolder> GetBoxFolderAsync(string fileId);
		Task<string> CreateSharedLinkAsync(string fileId);
		Task<BoxUser> GetUserInformationAsync();

		Task<BoxFile> UploadFileAsync(FileMetadata fileMetaData, Stream fileStream, string fileName,
			string parentFolderId, IOutputListener listener, CancellationToken token);
		Task<bool> DeleteFileAsync(string fileId);
		Task<bool> CreateAndSelectTechsmithFolderAsync();
	}
}
