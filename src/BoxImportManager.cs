/*
 * Feeds the folder picker from the Box folder listing, copying only each child folder's id and
 * name into a view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FileSystemUI.Interfaces;
using FileSystemUI.ViewModels;

namespace Box
{
    /// <summary>
    /// Gives the folder picker the Box folders.
    /// </summary>
    internal sealed class BoxImportManager : IImportManager
    {
        private readonly IBox _boxApi;

        public BoxImportManager(IBox boxApi)
        {
            _boxApi = boxApi;
        }

        public async Task<IEnumerable<FileSystemItemViewModel>> GetChildFoldersAsync(string folderId)
        {
            var folders = await _boxApi.GetChildFoldersAsync(folderId);
            // ToList builds the view models once, so the picker does not remap the folders each
            // time it enumerates the result.
            return folders.Select(folder => new FileSystemItemViewModel { Id = folder.Id, Name = folder.Name }).ToList();
        }
    }
}
