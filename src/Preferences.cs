/*
 * Holds the user's settings: identity, upload folder, prompt flags, the current auth session and
 * the IDs of users seen before. The constructor fills defaults so a fresh instance targets the
 * root folder and prompts for settings. The two [XmlIgnore] members are left out by XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Box.V2.Auth;
using Box.V2.Config;

namespace Box
{
    public class Preferences
    {
        public Preferences()
        {
            UserEmail = "";
            UserId = "";
            // "0" is the ID that Uploader.EnsureUploadFolderExistsAsync accepts as root without
            // looking the folder up.
            UploadFolderId = "0";
            UploadFolderName = "\\";
            FirstRun = true;
            PromptForSettings = true;
            AuthSession = new AuthSession();
        }

        /// <summary>
        /// Replaces the stored session with a new copy rather than updating the existing one.
        /// </summary>
        public void SetNewAuthSession(OAuthSession session)
        {
            AuthSession = new AuthSession(session);
        }

        public AuthSession AuthSession { get; set; }

        public List<string> PreviousUsers { get; set; } = new List<string>();
        public bool PromptForSettings { get; set; }
        public bool FirstRun { get; set; }
        public string UserEmail { get; set; }
        public string UserId { get; set; }
        public string UserFullName { get; set; }

        public string UploadFolderId { get; set; }
        public string UploadFolderName { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public bool CurrentUserHasLoggedInBefore => PreviousUsers.Contains(UserId);
    }
}
