/*
 * Holds a plain copy of an OAuth session's access token, refresh token, expiry and token type; the
 * parameterless constructor leaves every field at its default so an instance can be built empty
 * and filled through its setters.
 */
using System.Windows;
using System.Windows.Controls;
using Box.V2.Auth;
using Box.V2.Config;
using CommonManagedRes;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.Utils;

namespace Box
{
    public class AuthSession
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        public string TokenType { get; set; }

        public AuthSession() { }

        /// <summary>
        /// Copies all four values from the SDK session object; passing null throws when the first
        /// property is read.
        /// </summary>
        public AuthSession( OAuthSession session)
        {
            AccessToken = session.AccessToken;
            RefreshToken = session.RefreshToken;
            ExpiresIn = session.ExpiresIn;
            TokenType = session.TokenType;
        }
    }
}
