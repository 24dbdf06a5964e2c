// Stand-in for the maker's PluginCommon.Utils: XML preferences, and a default-browser sign-in that, with no browser here, requests the sign-in page itself.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace PluginCommon.Utils
{
    public interface IPreferencesManager<T>
    {
        T Preferences { get; }
        void Write();
        void ResetPreferences();
    }

    public sealed class PreferencesManager<T> : IPreferencesManager<T> where T : new()
    {
        private readonly string _path;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public PreferencesManager(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                Preferences = new T();
                return;
            }

            using (var stream = File.OpenRead(path))
            {
                Preferences = (T)_serializer.Deserialize(stream);
            }
        }

        public T Preferences { get; private set; }

        public void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            using (var stream = File.Create(_path))
            {
                _serializer.Serialize(stream, Preferences);
            }
        }

        public void ResetPreferences()
        {
            Preferences = new T();
            Write();
        }
    }

    public sealed class DefaultBrowserAuthenticator
    {
        private readonly string _authCodeQueryParam;
        private readonly string _successHtml;
        private readonly string _failHtml;
        private readonly string _redirectUrl;
        private HttpListener _listener;

        public DefaultBrowserAuthenticator(string authCodeQueryParam, string successHtml, string failHtml)
        {
            _authCodeQueryParam = authCodeQueryParam;
            _successHtml = successHtml;
            _failHtml = failHtml;
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            _redirectUrl = string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", ((IPEndPoint)freePort.LocalEndpoint).Port);
            freePort.Stop();
        }

        public bool SignInSuccess { get; private set; }
        public string AuthParams { get; private set; }

        public string GetRedirectUrl()
        {
            return _redirectUrl;
        }

        public Thread SignIn(Uri authUri)
        {
            SignInSuccess = false;
            AuthParams = null;
            var listener = new HttpListener();
            listener.Prefixes.Add(_redirectUrl);
            listener.Start();
            _listener = listener;
            var thread = new Thread(() => Listen(listener, authUri)) { IsBackground = true };
            thread.Start();
            return thread;
        }

        public void CancelSignIn()
        {
            _listener?.Close();
        }

        private void Listen(HttpListener listener, Uri authUri)
        {
            // Plays the user's browser: it asks for the sign-in page and follows the redirects to the listener.
            var browser = new HttpClient();
            browser.GetAsync(authUri);
            try
            {
                var context = listener.GetContext();
                var query = context.Request.Url.Query;
                SignInSuccess = query.Contains(_authCodeQueryParam);
                AuthParams = SignInSuccess ? query : null;
                var page = Encoding.UTF8.GetBytes(SignInSuccess ? _successHtml : _failHtml);
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
                // the sign-in was cancelled
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
