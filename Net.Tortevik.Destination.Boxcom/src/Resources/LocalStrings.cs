/*
 * Gives typed access to the Boxcom destination's texts. Each property reads its key from this
 * assembly's LocalStrings resources at the time of the call, using the current UI culture. A key
 * that is missing gives null, and a misspelled key string does the same without any error.
 */
namespace Net.Tortevik.Destination.Boxcom.Resources {
    /// <summary>
    /// The destination's texts (LocalStrings.resx).
    /// </summary>
    internal static class LocalStrings {
        /// <summary>
        /// If no embedded resource exists under this base name, the first lookup throws
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager("Net.Tortevik.Destination.Boxcom.Resources.LocalStrings", typeof(LocalStrings).Assembly);

        internal static string BoxcomConfigurationName { get { return ResourceManager.GetString("BoxcomConfigurationName"); } }

        internal static string BoxcomDestinationTestSuccess { get { return ResourceManager.GetString("BoxcomDestinationTestSuccess"); } }

        internal static string BoxcomDestinationTestTitle { get { return ResourceManager.GetString("BoxcomDestinationTestTitle"); } }

        internal static string BoxDestinationException { get { return ResourceManager.GetString("BoxDestinationException"); } }

        internal static string BoxErrorMessage1 { get { return ResourceManager.GetString("BoxErrorMessage1"); } }

        internal static string BoxErrorMessage4 { get { return ResourceManager.GetString("BoxErrorMessage4"); } }

        internal static string ConnectionClosingError { get { return ResourceManager.GetString("ConnectionClosingError"); } }

        internal static string ConnectionOpeningError { get { return ResourceManager.GetString("ConnectionOpeningError"); } }

        /// <summary>
        /// SettingsControl shows this text in the user name label while the background lookup of
        /// the user's name runs; the name or an error message then replaces it.
        /// </summary>
        internal static string ConnectionProgressMessage { get { return ResourceManager.GetString("ConnectionProgressMessage"); } }

        internal static string ConsistencyUnauthorized { get { return ResourceManager.GetString("ConsistencyUnauthorized"); } }

        internal static string DestinationNotSetText { get { return ResourceManager.GetString("DestinationNotSetText"); } }

        internal static string ErrorCaption { get { return ResourceManager.GetString("ErrorCaption"); } }

        internal static string ErrorFile0NotFound { get { return ResourceManager.GetString("ErrorFile0NotFound"); } }

        internal static string ErrorGettingFileSize { get { return ResourceManager.GetString("ErrorGettingFileSize"); } }

        internal static string ErrorHint { get { return ResourceManager.GetString("ErrorHint"); } }

        internal static string ErrorMessageFileSize0NotEquals1 { get { return ResourceManager.GetString("ErrorMessageFileSize0NotEquals1"); } }
    }
}
