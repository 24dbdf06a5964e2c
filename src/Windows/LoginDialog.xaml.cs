/*
 * Login dialog with an embedded browser. On load it opens the config's authorization URL. When the
 * browser heads for the callback URL, it cancels that navigation, starts the code exchange as
 * AuthTask, and closes, so LoginHelper.Login can wait on the task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Box.Interfaces;
using Box.V2.Config;
using WPFCommonControls.ExtensionMethods;

namespace Box.Windows
{
	public partial class LoginDialog
	{
		private readonly BoxConfig _config;
		private readonly ILoginHelper _helper;

		public Task AuthTask { get; private set; }

		public LoginDialog(ILoginHelper helper)
		{
			_helper = helper;
			_config = _helper.GetConfig();
			this.InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.Browser.Navigate(_config.AuthCodeUri);
		}

		private void OnNavigating(object sender, NavigatingCancelEventArgs e)
		{
			if (_helper.IsCallbackUrl(e.Uri.AbsoluteUri))
			{
				// e.Uri.Query carries the leading "?", for example "?code=abc", which
				// AuthenticateClientFromQuery expects.
				this.AuthTask = Task.Run(() => _helper.AuthenticateClientFromQuery(e.Uri.Query).Wait());
				// Cancelling keeps the browser from loading the callback address itself.
				e.Cancel = true;
				this.Close();
			}
		}
	}
}
