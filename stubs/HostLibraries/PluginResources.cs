// Stand-in for the maker's CommonManagedRes: the plug-in's display texts.
namespace CommonManagedRes
{
    public static class PluginResources
    {
        public static string ButtonTextSignIn => "Sign In";
        public static string ButtonTextSignOut => "Sign Out";
        public static string NotSignedIn => "Not signed in";
        public static string SIGNIN_RESPONSE_HTML =>
            "<html><body><h1>Signed in</h1><p>You can close this page and return to {0}.</p></body></html>";
        public static string ERROR_RESPONSE_HTML =>
            "<html><body><h1>Sign-in failed</h1><p>Return to {0} and try again.</p></body></html>";
        public static string ErrorGeneral => "Something went wrong. Please try again.";
        public static string UploadSuccessful => "Uploaded. The link is on the clipboard.";
        public static string Box_ErrorUploadSuccessClipboardFail => "Uploaded to Box, but no shared link could be made.";
        public static string ErrorFileExistsTitle => "File Exists";
        public static string Box_ErrorFileExistsHeader => "A file of that name is already in the Box folder.";
        public static string ErrorFileExistsBodyText => "\"{0}\" exists. Overwrite it, or upload under a new name?";
        public static string Box_ButtonTextOverwrite => "Overwrite";
        public static string Box_ButtonTextRename => "Rename";
        public static string ButtonTextCancel => "Cancel";
        public static string Box_ErrorFormTitle => "Box";
        public static string ErrorFolderNotFoundHeader => "Folder not found";
        public static string Box_ErrorFolderNotFoundBody => "The Box upload folder no longer exists. Select another folder.";
        public static string ButtonTextSelectFolder => "Select Folder";
    }
}
