using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Box.Authentication;
using BoxServer;
using Microsoft.AspNetCore.Builder;
using PluginCommon.Utils;
using Xunit;

namespace Box.Tests
{
    /// <summary>
    /// Starts the Box service stand-in in-process on a free port, and points BOX_API_URL at it.
    /// </summary>
    public sealed class BoxServiceFixture : IAsyncLifetime
    {
        public const string Login = "tester@example.com";
        public const string Name = "Test User";

        private WebApplication _app;

        public async Task InitializeAsync()
        {
            _app = BoxServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--login", Login, "--name", Name });
            await _app.StartAsync();
            Environment.SetEnvironmentVariable("BOX_API_URL", _app.Urls.First() + "/");
        }

        public Task DisposeAsync()
        {
            return _app.StopAsync();
        }

        public static string NewPreferencesPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Preferences.xml");
        }

        /// <summary>
        /// Signs in through the default-browser flow, as the account window does.
        /// </summary>
        internal static async Task<AuthHelper> SignInAsync(IPreferencesManager<Preferences> prefManager)
        {
            var authHelper = new AuthHelper(prefManager, "Tests");
            Assert.True(await authHelper.SignInAsync("Tests"));
            return authHelper;
        }
    }

    [CollectionDefinition(nameof(BoxServiceFixture))]
    public sealed class BoxServiceCollection : ICollectionFixture<BoxServiceFixture>
    {
    }
}
