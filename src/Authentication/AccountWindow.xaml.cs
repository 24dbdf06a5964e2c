using System;
using System.Windows;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.Utils;
using CommonManagedRes;
using Box.V2.Exceptions;

namespace Box.Authentication
{
    /// <summary>
    /// Interaction logic for AccountWindow.xaml
    /// </summary>
    internal sealed partial class AccountWindow
    {
        private readonly IAuthHelper _authHelper;
        private readonly IPreferencesManager<Preferences> _prefManager;
        private readonly bool _autoClose;
        private readonly string _productDisplayName;
        /// <summary>
        /// Tracks signed-in state locally, set from the helper at construction and updated by
        /// sign-in and sign-out.
        /// </summary>
        private bool _authenticated;

        public AccountWindow(IAuthHelper authHelper, IPreferencesManager<Preferences> prefManager, bool autoClose, string productDisplayName)
        {
            _authHelper = authHelper;
            _prefManager = prefManager;
            _autoClose = autoClose;
            _productDisplayName = productDisplayName;
            _authenticated = authHelper.IsSignedIn();
            InitializeComponent();
        }

        /// <summary>
        /// Async void because it is a WPF event handler; an exception from SignInAsync or LogoutAsync
        /// cannot be caught by the caller, so it is caught here and the user stays signed out.
        /// </summary>
        private async void AuthClicked(object sender, RoutedEventArgs e)
        {
            if (_authenticated)
            {
                // sign-out; Box revokes the shared client's tokens, so no later refresh saves them again
                _prefManager.ResetPreferences();
                _authenticated = false;
                try
                {
                    await _authHelper.GetClient().Auth.LogoutAsync();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // sign-in
                try
                {
                    _authenticated = await _authHelper.SignInAsync(_productDisplayName);
                }
                catch (Exception)
                {
                }

                this.ForegroundAndActivate(); // handles action replays where the host application's window covers the settings window
            }

            SetControlState();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetControlState();
        }

        /// <summary>
        /// Stops any pending sign-in when the window closes, so a sign-in started here does not
        /// finish after the window is gone.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            _authHelper.CancelSignIn();
        }

        private void SetControlState()
        {
            if (_authenticated)
            {
                AuthButton.Content = PluginResources.ButtonTextSignOut;
                UsernameLabel.Text = _prefManager.Preferences.UserEmail;
                // With auto-close, the window closes as soon as it shows a signed-in state,
                // including on load when the user is already signed in.
                if (_autoClose)
                {
                    Close();
                }
            }
            else
            {
                AuthButton.Content = PluginResources.ButtonTextSignIn;
                UsernameLabel.Text = PluginResources.NotSignedIn;
            }
        }
    }
}
