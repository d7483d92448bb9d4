/*
 * Exposes the destination's texts as read-only properties. Each property looks up its key by name
 * in the embedded LocalStrings resources every time it is read. The shared ResourceManager picks
 * the culture at each call, so a text follows the thread's current UI culture at the moment it is
 * read.
 */
namespace Net.Tortevik.Destination.Dropbox.Resources
{
    /// <summary>
    /// The destination's texts (LocalStrings.resx).
    /// </summary>
    internal static class LocalStrings
    {
        /// <summary>
        /// This is created once for the type. The base name must match the full name of the
        /// embedded resource in this assembly; otherwise a lookup throws
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager("Net.Tortevik.Destination.Dropbox.Resources.LocalStrings", typeof(LocalStrings).Assembly);

        /// <summary>
        /// Each getter passes its own property name as the key. If the resources lack that key,
        /// GetString returns null instead of throwing.
        /// </summary>
        internal static string ConnectProgressMessage { get { return ResourceManager.GetString("ConnectProgressMessage"); } }

        internal static string ConsistencyUnauthorized { get { return ResourceManager.GetString("ConsistencyUnauthorized"); } }

        internal static string DestinationName { get { return ResourceManager.GetString("DestinationName"); } }

        internal static string DropboxAppFolder0 { get { return ResourceManager.GetString("DropboxAppFolder0"); } }

        internal static string DropboxAppFolderName { get { return ResourceManager.GetString("DropboxAppFolderName"); } }

        internal static string DropboxConfigurationName { get { return ResourceManager.GetString("DropboxConfigurationName"); } }

        internal static string DropboxConfigurationNotSetText { get { return ResourceManager.GetString("DropboxConfigurationNotSetText"); } }

        internal static string DropboxDestinationTestSuccess { get { return ResourceManager.GetString("DropboxDestinationTestSuccess"); } }

        internal static string DropboxDestinationTestTitle { get { return ResourceManager.GetString("DropboxDestinationTestTitle"); } }

        internal static string DropboxExceptionMessage { get { return ResourceManager.GetString("DropboxExceptionMessage"); } }

        internal static string DropboxText01 { get { return ResourceManager.GetString("DropboxText01"); } }

        internal static string ErrorHint { get { return ResourceManager.GetString("ErrorHint"); } }

        internal static string ErrorMessageFileSize0NotEquals1 { get { return ResourceManager.GetString("ErrorMessageFileSize0NotEquals1"); } }

        internal static string FileSizeNotEqualsMessage { get { return ResourceManager.GetString("FileSizeNotEqualsMessage"); } }

        internal static string RemoteFileNotFoundMessage { get { return ResourceManager.GetString("RemoteFileNotFoundMessage"); } }
    }
}
