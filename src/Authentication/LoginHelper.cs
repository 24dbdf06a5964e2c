/*
 * Builds and caches the single Box client and config this helper hands out. On first GetClient, if
 * preferences hold an access token, it rebuilds an OAuth session from them and checks it with a
 * one-item listing of folder "0". A Box error during that check resets preferences, and the helper
 * falls back to a client with no session. Login shows a LoginDialog, which passes the callback
 * query to AuthenticateClientFromQuery. A successful authentication raises SessionAuthenticated,
 * which saves the session and current user details to preferences.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Interop;
using Box.Interfaces;
using Box.V2;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Exceptions;
using Box.V2.Models;
using Box.Windows;
using PluginCommon.Utils;
using WPFCommonControls.ExtensionMethods;

namespace Box.Authentication
{
	public sealed class LoginHelper : ILoginHelper
	{
		private BoxClient _client;
		private BoxConfig _config;

		private const string CallbackUrl = "https://localhost/authorize";
		private const string ClientId = "YOUR_CLIENT_ID";
		private const string ClientSecret = "YOUR_CLIENT_SECRET";
		private const string AuthCodeQueryParam = "?code=";
		private readonly IPreferencesManager<Preferences> _prefManager;

		public LoginHelper(IPreferencesManager<Preferences> prefManager)
		{
			_prefManager = prefManager;
		}

		public BoxConfig GetConfig()
		{
			// Created once and reused, so the dialog's authorization URL and the client share one
			// callback URL.
			return _config ?? (_config = new BoxConfig(ClientId, ClientSecret, new Uri(CallbackUrl)));
		}

		public BoxClient GetClient()
		{
			if (_client == null)
			{
				var config = GetConfig();
				_client = ConstructAndVerifyClient(config);
				// Attached only when the client is first built; every later authentication on this
				// client persists its session through this handler.
				_client.Auth.SessionAuthenticated += (_, _) => SaveSessionInfo();
			}

			return _client;
		}

        private BoxClient ConstructAndVerifyClient(IBoxConfig config)
        {
            if (IsLoggedIn())
            {
                var client = new BoxClient(config, GetOAuthSession());
                try
                {
                    // The listing is only a token check and its result is discarded; reaching the
                    // next line means the stored session was accepted.
                    _ = client.FoldersManager.GetFolderItemsAsync("0", 1).Result;
                    // since we're here, things are good!
                    return client;
                }
                catch (AggregateException aex)
                {
                    // Failures with no BoxException inside keep the stored preferences but still
                    // fall through to a client without a session.
                    if (aex.InnerExceptions.Any(x => x is BoxException))
                    {
                        _prefManager.ResetPreferences();
                    }
                }
                catch (BoxException)
                {
                    _prefManager.ResetPreferences();
                }
            }
            
            // Reached when nothing is stored or the check failed; this client must be
            // authenticated through Login before use.
            return new BoxClient(config);
        }

		private OAuthSession GetOAuthSession()
		{
			var authSession = _prefManager.Preferences.AuthSession;
			return new OAuthSession(authSession.AccessToken, authSession.RefreshToken, authSession.ExpiresIn, authSession.TokenType);
		}

		public bool IsLoggedIn()
		{
			// Only presence of a non-empty access token counts here; expiry is not checked, which
			// is why ConstructAndVerifyClient probes the server.
			return _prefManager.Preferences.AuthSession != null &&
				   !string.IsNullOrEmpty(_prefManager.Preferences.AuthSession.AccessToken);
		}

		public bool Login(nint parentHandle)
		{
			var dlg = new LoginDialog(this);
			new WindowInteropHelper(dlg).Owner = parentHandle;
			dlg.ShowDialogInBlurryScaledDPIContext();

			// A null task means the dialog closed without the browser ever reaching the callback
			// URL.
			if (dlg.AuthTask == null) return false;
			// Blocks until the code exchange and the SaveSessionInfo it triggers have finished;
			// failures surface from Wait as an AggregateException.
			dlg.AuthTask.Wait();

			return true;
		}

		private void SaveSessionInfo()
		{
			var prefs = _prefManager.Preferences;
			// GetClient returns the cached _client here, because this runs only after the client
			// was constructed.
			prefs.SetNewAuthSession(GetClient().Auth.Session);

			var currentUser = _client.UsersManager.GetCurrentUserInformationAsync().Result;
			prefs.UserEmail = currentUser.Login;
			prefs.UserId = currentUser.Id;
			prefs.UserFullName = currentUser.Name;

			_prefManager.Write();
		}

		public bool IsCallbackUrl(string url)
		{
			// Prefix match, so the callback URL followed by a query string still counts.
			return url.StartsWith(CallbackUrl, StringComparison.OrdinalIgnoreCase);
		}

		public async Task<bool> AuthenticateClientFromQuery(string query)
		{
			bool queryContainsAuthCode = query.StartsWith(AuthCodeQueryParam, StringComparison.OrdinalIgnoreCase);
			if (queryContainsAuthCode)
			{
				// For example, a query of "?code=abc" yields the authorization code "abc".
				string authCode = query.Replace(AuthCodeQueryParam, "");
				// Success raises SessionAuthenticated, which runs SaveSessionInfo.
				await GetClient().Auth.AuthenticateAsync(authCode);
			}

			return queryContainsAuthCode;
		}
	}
}
