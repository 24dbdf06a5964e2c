/*
 * Runs Box OAuth sign-in through the system browser and hands out one lazily built BoxClient whose
 * session lives in preferences. The constructor builds the success and error pages, the browser
 * authenticator and a BoxConfig whose redirect URL comes from that authenticator. The first
 * GetClient or SignInAsync call builds the client: it restores any stored session and probes the
 * root folder, and resets preferences on a Box error. After SignInAsync exchanges the browser's
 * code, the client's SessionAuthenticated handler stores the new tokens and user profile.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Box.V2;
using Box.V2.Auth;
using Box.V2.Config;
using PluginCommon.Utils;

namespace Box.Authentication
{
    internal sealed class AuthHelper : IAuthHelper
    {
        private const string _clientId = "YOUR_CLIENT_ID";
        private const string _clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Passed to the browser authenticator; the code itself is later read from the parsed
        /// "code" parameter in SignInAsync.
        /// </summary>
        private const string _authCodeQueryParam = "code=";

        public AuthHelper(IPreferencesManager<Preferences> prefManager, string productDisplayName)
        {
            _prefManager = prefManager;
            var successHtml =
                string.Format(CultureInfo.InvariantCulture, CommonManagedRes.PluginResources.SIGNIN_RESPONSE_HTML,
                    productDisplayName);
            var failHtml = string.Format(CultureInfo.InvariantCulture, CommonManagedRes.PluginResources.ERROR_RESPONSE_HTML, productDisplayName);
            _authenticator = new DefaultBrowserAuthenticator(_authCodeQueryParam, successHtml, failHtml);
            // The redirect URI is taken from the authenticator so that Box's redirect matches what
            // the authenticator serves.
            _config = new BoxConfig(_clientId, _clientSecret, new Uri(_authenticator.GetRedirectUrl()));
            // Deferred because building the client may block on a network probe; Lazy's default
            // mode builds it at most once across threads.
            _lazyClient = new Lazy<BoxClient>(ConstructClient);
        }

        public BoxClient GetClient()
        {
            return _lazyClient.Value;
        }

        public bool IsSignedIn()
        {
            // Only checks for a stored non-empty access token, not whether it has expired or been
            // revoked.
            return _prefManager.Preferences.AuthSession != null &&
                   !string.IsNullOrEmpty(_prefManager.Preferences.AuthSession.AccessToken);
        }

        public async Task<bool> SignInAsync(string productDisplayName)
        {
            // SignIn returns a thread that is joined on a pool thread, so the caller's thread
            // stays free during the browser flow.
            await Task.Run(() => { _authenticator.SignIn(_config.AuthCodeUri).Join(); });
            if (_authenticator.SignInSuccess)
            {
                // Exchanging the code authenticates the session, which fires the handler
                // registered in ConstructClient to persist it.
                NameValueCollection queryParams = System.Web.HttpUtility.ParseQueryString(_authenticator.AuthParams);
                await _lazyClient.Value.Auth.AuthenticateAsync(queryParams["code"]);
                return true;
            }
            return false;
        }

        public void CancelSignIn()
        {
            _authenticator.CancelSignIn();
        }

        private BoxClient ConstructClient()
        {
            BoxClient client = null;
            if (IsSignedIn())
            {
                var authSession = _prefManager.Preferences.AuthSession;
                var session = new OAuthSession(authSession.AccessToken, authSession.RefreshToken,
                    authSession.ExpiresIn, authSession.TokenType);
                client = new BoxClient(_config, session);
                try
                {
                    // access api to verify creds still valid, throws AggregateException if creds bad
                    client.FoldersManager.GetFolderItemsAsync("0", 1).Wait();
                }
                catch (AggregateException aggEx)
                {
                    // Only Box failures clear the stored credentials; other failures are swallowed
                    // and the stored session is kept.
                    if (aggEx.InnerExceptions.Any(x => x is Box.V2.Exceptions.BoxException))
                    {
                        _prefManager.ResetPreferences();
                    }
                }
                catch (Box.V2.Exceptions.BoxException)
                {
                    _prefManager.ResetPreferences();
                }
            }

            if (client == null)
            {
                client = new BoxClient(_config);
            }

            // Registered on both restored and fresh clients, so every new session is written back
            // to preferences.
            client.Auth.SessionAuthenticated += (_, _) =>
            {
                // write new credentials to preferences
                SaveSessionInfo();
            };

            return client;
        }

        private void SaveSessionInfo()
        {
            var pref = _prefManager.Preferences;
            pref.SetNewAuthSession(_lazyClient.Value.Auth.Session);
            // Blocks the event's thread on a user-info request before writing the preferences.
            var me = _lazyClient.Value.UsersManager.GetCurrentUserInformationAsync().Result;
            pref.UserEmail = me.Login;
            pref.UserId = me.Id;
            pref.UserFullName = me.Name;
            _prefManager.Write();
        }

        private readonly IPreferencesManager<Preferences> _prefManager;
        private readonly Lazy<BoxClient> _lazyClient;
        private readonly DefaultBrowserAuthenticator _authenticator;
        private readonly BoxConfig _config;
    }
}
