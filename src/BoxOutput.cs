using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using Box.Authentication;
using FileSystemUI.Interfaces;
using PluginCommon.Utils;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using WPFCommonControls.ExtensionMethods;

namespace Box
{
    /// <summary>
    /// The share destination that the host calls: it creates the plug-in's parts and joins them.
    /// </summary>
    public sealed class BoxOutput
    {
        private readonly string _productDisplayName;
        private readonly IPreferencesManager<Preferences> _prefManager;
        private readonly IAuthHelper _authHelper;
        private readonly IBox _boxApi;
        private readonly IImportManager _importManager;

        public BoxOutput(string productDisplayName)
        {
            _productDisplayName = productDisplayName;
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _prefManager = new PreferencesManager<Preferences>(Path.Combine(appData, "Box", "Preferences.xml"));
            _authHelper = new AuthHelper(_prefManager, productDisplayName);
            _boxApi = new BoxApi(_authHelper, _prefManager);
            _importManager = new BoxImportManager(_boxApi);
        }

        public void ShowAccount(IntPtr parentHwnd)
        {
            _authHelper.GetClient();
            ShowAccountWindow(parentHwnd, false);
        }

        /// <summary>
        /// Signs the user in when needed, selects the TechSmith folder on a user's first share, then
        /// uploads; a Rename answer uploads again as "name (2)", "name (3)" and so on.
        /// </summary>
        public async Task<OutputResultInfo> OutputAsync(FileMetadata fileMetaData, string fileName, IOutputListener listener,
            IntPtr parentHwnd, CancellationToken cancelToken)
        {
            // Building the client checks the saved session, and resets it when Box refuses it.
            _authHelper.GetClient();
            if (!_authHelper.IsSignedIn())
            {
                ShowAccountWindow(parentHwnd, true);
                if (!_authHelper.IsSignedIn())
                {
                    return new OutputResultInfo { Result = OutputResult.Canceled };
                }
            }

            if (!_prefManager.Preferences.CurrentUserHasLoggedInBefore && await _boxApi.CreateAndSelectTechsmithFolderAsync())
            {
                _prefManager.Preferences.PreviousUsers.Add(_prefManager.Preferences.UserId);
                _prefManager.Write();
            }

            var uploader = new Uploader(listener, _boxApi, _importManager, _prefManager, parentHwnd);
            for (var copy = 1; ; copy++)
            {
                var name = copy == 1 ? fileName : string.Format(CultureInfo.InvariantCulture, "{0} ({1})", fileName, copy);
                try
                {
                    return await uploader.UploadAsync(fileMetaData, name, cancelToken);
                }
                catch (RetryException)
                {
                    // the user chose Rename: try the next name
                }
            }
        }

        private void ShowAccountWindow(IntPtr parentHwnd, bool autoClose)
        {
            var window = new AccountWindow(_authHelper, _prefManager, autoClose, _productDisplayName);
            new WindowInteropHelper(window).Owner = parentHwnd;
            window.ShowDialogInBlurryScaledDPIContext();
        }
    }
}
