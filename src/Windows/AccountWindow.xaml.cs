/*
 * Shows the stored user's email and full name. Signing out clears all preferences and closes the
 * dialog with a true result.
 */
using System.Windows;
using Box.Interfaces;
using PluginCommon.Utils;

namespace Box.Windows
{
	public partial class AccountWindow
	{
		private readonly IPreferencesManager<Preferences> _prefsManager;

		public AccountWindow(IPreferencesManager<Preferences> prefsManager)
		{
			_prefsManager = prefsManager;
			this.InitializeComponent();

			this.EmailTextBlock.Text = _prefsManager.Preferences.UserEmail;
			this.NameTextBlock.Text = _prefsManager.Preferences.UserFullName;

		}

		private void OnSignOutClicked(object sender, RoutedEventArgs e)
		{
			_prefsManager.ResetPreferences();
			// Setting DialogResult closes the modal window and reports the sign-out to the caller.
			this.DialogResult = true;
		}
	}
}
