// Stand-in for Box's .NET SDK (Box.V2): the client, its configuration, OAuth2 and the HTTP calls to the service at BOX_API_URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Exceptions;
using Box.V2.Managers;

namespace Box.V2
{
    public sealed class BoxClient
    {
        public BoxClient(IBoxConfig config)
            : this(config, null)
        {
        }

        public BoxClient(IBoxConfig config, OAuthSession session)
        {
            var service = new BoxService(config);
            Auth = new AuthRepository(service, config, session);
            service.Auth = Auth;
            FoldersManager = new BoxFoldersManager(service);
            FilesManager = new BoxFilesManager(service);
            UsersManager = new BoxUsersManager(service);
        }

        public AuthRepository Auth { get; }
        public BoxFoldersManager FoldersManager { get; }
        public BoxFilesManager FilesManager { get; }
        public BoxUsersManager UsersManager { get; }
    }

    /// <summary>
    /// Sends a request with the session's bearer token, and reads the snake_case JSON answer.
    /// </summary>
    internal sealed class BoxService
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        private static readonly HttpClient _http = new HttpClient();
        private readonly IBoxConfig _config;

        internal BoxService(IBoxConfig config)
        {
            _config = config;
        }

        internal AuthRepository Auth { get; set; }

        internal Uri UriOf(string path)
        {
            return new Uri(_config.BoxApiHostUri, path);
        }

        internal Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            var content = body == null ? null : JsonContent.Create(body, body.GetType(), options: Json);
            return SendAsync<T>(new HttpRequestMessage(method, UriOf(path)) { Content = content });
        }

        internal async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            if (Auth.Session != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Auth.Session.AccessToken);
            }

            using (var response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // In this stub any failed status becomes a plain BoxException whose message holds
                // the status and body. The SDK instead throws BoxAPIException for API errors and,
                // after a 401, refreshes the token and retries.
                if (!response.IsSuccessStatusCode)
                {
                    throw new BoxException(string.Format(CultureInfo.InvariantCulture, "{0} {1}: {2}",
                        (int)response.StatusCode, response.StatusCode, body));
                }

                return body.Length == 0 ? default(T) : JsonSerializer.Deserialize<T>(body, Json);
            }
        }
    }
}

namespace Box.V2.Config
{
    public interface IBoxConfig
    {
        string ClientId { get; }
        string ClientSecret { get; }
        Uri BoxApiHostUri { get; }
    }

    public sealed class BoxConfig : IBoxConfig
    {
        public BoxConfig(string clientId, string clientSecret, Uri redirectUri)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
            // This stub reads the service address from BOX_API_URL and sends API and upload calls
            // to that one host. The SDK's configuration points at Box's own API and upload hosts.
            BoxApiHostUri = new Uri(Environment.GetEnvironmentVariable("BOX_API_URL") ?? "http://localhost:5080/");
        }

        public string ClientId { get; }
        public string ClientSecret { get; }
        public Uri RedirectUri { get; }
        public Uri BoxApiHostUri { get; }

        public Uri AuthCodeUri => new Uri(BoxApiHostUri, string.Format(CultureInfo.InvariantCulture,
            "api/oauth2/authorize?response_type=code&client_id={0}&redirect_uri={1}",
            Uri.EscapeDataString(ClientId), Uri.EscapeDataString(RedirectUri.AbsoluteUri)));
    }
}

namespace Box.V2.Auth
{
    public sealed class OAuthSession
    {
        public OAuthSession(string accessToken, string refreshToken, int expiresIn, string tokenType)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresIn = expiresIn;
            TokenType = tokenType;
        }

        public string AccessToken { get; }
        public string RefreshToken { get; }
        public int ExpiresIn { get; }
        public string TokenType { get; }
    }

    public sealed class SessionAuthenticatedEventArgs : EventArgs
    {
        public SessionAuthenticatedEventArgs(OAuthSession session)
        {
            Session = session;
        }

        public OAuthSession Session { get; }
    }

    public sealed class AuthRepository
    {
        private readonly BoxService _service;
        private readonly IBoxConfig _config;

        internal AuthRepository(BoxService service, IBoxConfig config, OAuthSession session)
        {
            _service = service;
            _config = config;
            Session = session;
        }

        public OAuthSession Session { get; private set; }

        public event EventHandler<SessionAuthenticatedEventArgs> SessionAuthenticated;

        /// <summary>
        /// Exchanges the code for a session, then raises SessionAuthenticated.
        /// </summary>
        public async Task<OAuthSession> AuthenticateAsync(string authCode)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = authCode,
                ["client_id"] = _config.ClientId,
                ["client_secret"] = _config.ClientSecret
            });
            var request = new HttpRequestMessage(HttpMethod.Post, _service.UriOf("oauth2/token")) { Content = form };
            Session = await _service.SendAsync<OAuthSession>(request).ConfigureAwait(false);
            SessionAuthenticated?.Invoke(this, new SessionAuthenticatedEventArgs(Session));
            return Session;
        }

        /// <summary>
        /// Has the service revoke the session's tokens.
        /// </summary>
        public async Task LogoutAsync()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = _config.ClientId,
                ["client_secret"] = _config.ClientSecret,
                ["token"] = Session.AccessToken
            });
            var request = new HttpRequestMessage(HttpMethod.Post, _service.UriOf("oauth2/revoke")) { Content = form };
            await _service.SendAsync<object>(request).ConfigureAwait(false);
        }
    }
}

namespace Box.V2.Exceptions
{
    public sealed class BoxException : Exception
    {
        public BoxException(string message)
            : base(message)
        {
        }
    }
}
