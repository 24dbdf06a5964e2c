/*
 * Uploads one output file to Box. It first makes sure the configured upload folder still exists,
 * letting the user pick another one if it does not. It then looks for a file with the same name
 * and asks whether to overwrite, rename or cancel. The file is read fully into memory, uploaded
 * and given a shared link, and that link becomes the result's location, clipboard data and open
 * action. Cancellation is checked after the upload and again after the link is made, and an
 * uploaded file is deleted when cancellation is found. Choosing rename throws RetryException
 * instead of returning a result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Box.V2.Exceptions;
using Box.V2.Models;
using CommonManagedRes;
using FileSystemUI;
using FileSystemUI.Interfaces;
using FileSystemUI.ViewModels;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.Utils;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace Box
{
    internal sealed class Uploader
    {
        private readonly IOutputListener _uploadListener;
        private readonly IBox _boxApi;
        private readonly IImportManager _importManager;
        private readonly IPreferencesManager<Preferences> _prefsManager;
        private readonly IntPtr _parentHwnd;

        public Uploader(IOutputListener uploadListener, IBox boxApi, IImportManager importManager, IPreferencesManager<Preferences> prefsManager, IntPtr parentHwnd)
        {
            _uploadListener = uploadListener;
            _boxApi = boxApi;
            _importManager = importManager;
            _prefsManager = prefsManager;
            _parentHwnd = parentHwnd;
        }

        public async Task<OutputResultInfo> UploadAsync(FileMetadata fileMetaData, string fileName, CancellationToken cancelToken)
        {
            if (!await EnsureUploadFolderExistsAsync())
            {
                return new OutputResultInfo {Result = OutputResult.Canceled};
            }

            // fileName arrives without an extension, so the source file's extension is added:
            // "clip" with "C:\a\b.mp4" becomes "clip.mp4".
            fileName += Path.GetExtension(fileMetaData.FilePath);

            var boxSameNameFile = await _boxApi.DoesFileExistAsync(fileName, _prefsManager.Preferences.UploadFolderId);

            // A null lookup result means no clash and maps to OK, which no switch case handles, so
            // the upload simply proceeds.
            var boxFileNameExistsAction = HandleFileNameExists(boxSameNameFile);

            switch (boxFileNameExistsAction)
            {
                case FileExistStatus.Cancelled:
                    return new OutputResultInfo { Result = OutputResult.Canceled };
                case FileExistStatus.Overwrite:
                    // The existing file is removed before the new upload starts.
                    await _boxApi.DeleteFileAsync(boxSameNameFile.Id);
                    break;
                case FileExistStatus.Rename:
                    // Thrown before anything is uploaded. By its own documentation, RetryException
                    // signals a retry of UploadAsync rather than an error.
                    throw new RetryException();
            }

            string uploadUrl;
            // Read synchronously and outside the try, so a failure reading the local file
            // propagates to the caller instead of becoming an Error result.
            var fileBytes = File.ReadAllBytes(fileMetaData.FilePath);
            BoxFile file = null;
            // Records whether a Box file now exists, so the catch block knows whether there is
            // anything to delete.
            var uploadedFile = false;
            try
            {
                using (var stream = new MemoryStream(fileBytes))
                {
                    file = await _boxApi.UploadFileAsync(fileMetaData, stream, fileName,
                                                         _prefsManager.Preferences.UploadFolderId, _uploadListener,
                                                         cancelToken);
                    uploadedFile = true;
                    // Checked once the upload returns. If cancellation was requested meanwhile,
                    // the new file is deleted and no link is made.
                    if (cancelToken.IsCancellationRequested)
                    {
                        await _boxApi.DeleteFileAsync(file.Id);
                        return new OutputResultInfo { Result = OutputResult.Canceled };
                    }

                    // 95 marks the upload as finished while the shared link is still pending, and
                    // 100 follows once the link exists.
                    _uploadListener.ReportOutputProgress(95, 0);
                    uploadUrl = await _boxApi.CreateSharedLinkAsync(file.Id);
                    _uploadListener.ReportOutputProgress(100, 0);
                }
            }
            catch
            {
                // Any exception counts as a cancellation if the token was signalled, and as a
                // general error otherwise. file is only set once the upload has returned, which is
                // exactly what uploadedFile tracks.
                if (cancelToken.IsCancellationRequested)
                {
                    if (uploadedFile)
                    {
                        await _boxApi.DeleteFileAsync(file.Id);
                    }

                    return new OutputResultInfo { Result = OutputResult.Canceled };
                }
                return new OutputResultInfo {Result = OutputResult.Error, Message = PluginResources.ErrorGeneral};
            }

            // Final check after the link is created: a late cancellation still removes the
            // uploaded file.
            if (cancelToken.IsCancellationRequested)
            {
                await _boxApi.DeleteFileAsync(file.Id);
                return new OutputResultInfo {Result = OutputResult.Canceled};
            }

            // The file is on Box, so this still reports success, but with a message instead of a
            // link or clipboard data.
            if (string.IsNullOrWhiteSpace(uploadUrl))
            {
                return new OutputResultInfo
                {
                    Result = OutputResult.Success,
                    Message = PluginResources.Box_ErrorUploadSuccessClipboardFail
                };
            }

            return new OutputResultInfo
            {
                Result = OutputResult.Success,
                Message = PluginResources.UploadSuccessful,
                OutputLocations = new List<string> { uploadUrl },
                ClipboardData = uploadUrl,
                OpenOutputDestinationAction = () =>
                {
                    // UseShellExecute lets the shell open the URL with the default handler;
                    // without it, .NET would try to start the URL as an executable.
                    var psi = new ProcessStartInfo(uploadUrl) { UseShellExecute = true };
                    Process.Start(psi);
                }
            };
        }

        private enum FileExistStatus
        {
            OK,
            Cancelled,
            Rename,
            Overwrite
        }

        /// <summary>
        /// A null item means there is no clash. Otherwise the Overwrite, Rename and Cancel buttons
        /// come back as Yes, No and any other result, and anything unexpected is treated as cancel.
        /// </summary>
        FileExistStatus HandleFileNameExists( BoxItem file)
        {
            if (file == null)
            {
                return FileExistStatus.OK;
            }

            var action = PluginMessageBoxWrapper.ShowModal(_parentHwnd,
                PluginResources.ErrorFileExistsTitle,
                PluginResources.Box_ErrorFileExistsHeader,
                string.Format(CultureInfo.InvariantCulture, PluginResources.ErrorFileExistsBodyText, file.Name),
                MessageBoxImageType.Question,
                PluginResources.Box_ButtonTextOverwrite,
                PluginResources.Box_ButtonTextRename,
                PluginResources.ButtonTextCancel);

            switch (action)
            {
                case PluginDialogResult.Yes:
                    return FileExistStatus.Overwrite;
                case PluginDialogResult.No:
                    return FileExistStatus.Rename;
                default:
                    return FileExistStatus.Cancelled;
            }
        }
        
        /// <summary>
        /// Returns true when uploading may go ahead. The root ID skips the lookup. A lookup that
        /// fails or returns null asks the user to choose a new folder, which is saved before
        /// returning true. Declining the prompt or leaving the picker without OK returns false.
        /// </summary>
        async Task<bool> EnsureUploadFolderExistsAsync()
        {
            var prefs = _prefsManager.Preferences;

            // please note that 0 is the ID box assigns the root folder, so we
            //  don't have to worry about not uploading anywhere if it's set to that
            if (prefs.UploadFolderId == "0")
            {
                return true;
            }

            BoxFolder metaData = null;
            try
            {
                metaData = await _boxApi.GetBoxFolderAsync(prefs.UploadFolderId);
            }
            catch
            {
                // intentionally empty - forces prompt from below if there are any errors
            }

            if (metaData == null)
            {
                var result = PluginMessageBoxWrapper.ShowModal(_parentHwnd, PluginResources.Box_ErrorFormTitle,
                    PluginResources.ErrorFolderNotFoundHeader,
                    PluginResources.Box_ErrorFolderNotFoundBody,
                    MessageBoxImageType.Question,
                    PluginResources.ButtonTextSelectFolder, PluginResources.ButtonTextCancel);
                if (result != PluginDialogResult.Yes)
                {
                    return false;
                }

                // The picker opens at the root folder for the signed-in user and allows only a
                // single folder to be selected.
                var openFileDialog = new FileSystemFileDialog(_importManager, prefs.UserEmail, "0", false)
                {
                    FileSelectionMode = SelectionMode.Single,
                    FileDialogMode = FileSystemFileDialog.DialogMode.SelectFolder
                };

                openFileDialog.ShowDialog();

                if (openFileDialog.Result == FileSystemFileDialog.FileDialogResult.OK)
                {
                    var folder = openFileDialog.ViewModel.SelectedItems.First();
                     prefs.UploadFolderId = folder.Id;
                     prefs.UploadFolderName = folder.Name;
                    // Persists the new folder ID and name through the preferences manager, so
                    // later uploads use it directly.
                    _prefsManager.Write();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
