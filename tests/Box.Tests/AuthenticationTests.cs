using System.Net.Http;
using System.Threading.Tasks;
using Box.Authentication;
using PluginCommon.Utils;
using Xunit;

namespace Box.Tests
{
    [Collection(nameof(BoxServiceFixture))]
    public sealed class AuthenticationTests
    {
        [Fact]
        public async Task SignInThroughTheBrowserSavesTheSessionAndTheUser()
        {
            var path = BoxServiceFixture.NewPreferencesPath();
            var authHelper = await BoxServiceFixture.SignInAsync(new PreferencesManager<Preferences>(path));

            var saved = new PreferencesManager<Preferences>(path).Preferences;
            Assert.False(string.IsNullOrEmpty(saved.AuthSession.AccessToken));
            Assert.Equal(BoxServiceFixture.Login, saved.UserEmail);
            Assert.Equal("1", saved.UserId);
            Assert.Equal(BoxServiceFixture.Name, saved.UserFullName);
            Assert.True(authHelper.IsSignedIn());
        }

        [Fact]
        public async Task SavedSessionIsKeptWhenTheServiceKnowsItAndResetWhenNot()
        {
            var path = BoxServiceFixture.NewPreferencesPath();
            await BoxServiceFixture.SignInAsync(new PreferencesManager<Preferences>(path));

            var known = new PreferencesManager<Preferences>(path);
            var token = known.Preferences.AuthSession.AccessToken;
            new AuthHelper(known, "Tests").GetClient();
            new LoginHelper(known).GetClient();
            Assert.Equal(token, new PreferencesManager<Preferences>(path).Preferences.AuthSession.AccessToken);

            var unknown = new PreferencesManager<Preferences>(path);
            unknown.Preferences.AuthSession.AccessToken = "unknown";
            var authHelper = new AuthHelper(unknown, "Tests");
            authHelper.GetClient();
            Assert.False(authHelper.IsSignedIn());
            Assert.Equal("", unknown.Preferences.UserId);

            var older = new PreferencesManager<Preferences>(BoxServiceFixture.NewPreferencesPath());
            older.Preferences.AuthSession.AccessToken = "unknown";
            var loginHelper = new LoginHelper(older);
            loginHelper.GetClient();
            Assert.False(loginHelper.IsLoggedIn());
        }

        [Fact]
        public async Task LoginHelperExchangesTheCallbackCode()
        {
            var path = BoxServiceFixture.NewPreferencesPath();
            var prefManager = new PreferencesManager<Preferences>(path);
            var loginHelper = new LoginHelper(prefManager);
            Assert.True(loginHelper.IsCallbackUrl("HTTPS://LOCALHOST/Authorize?code=x"));
            Assert.False(loginHelper.IsCallbackUrl("https://example.com/authorize?code=x"));

            Assert.False(await loginHelper.AuthenticateClientFromQuery("?error=access_denied"));
            Assert.False(loginHelper.IsLoggedIn());

            // Plays the embedded browser: the callback's query holds the code.
            string query;
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                query = (await browser.GetAsync(loginHelper.GetConfig().AuthCodeUri)).Headers.Location.Query;
            }

            Assert.True(await loginHelper.AuthenticateClientFromQuery(query));
            var saved = new PreferencesManager<Preferences>(path).Preferences;
            Assert.False(string.IsNullOrEmpty(saved.AuthSession.AccessToken));
            Assert.Equal(BoxServiceFixture.Login, saved.UserEmail);
        }
    }
}
