/*
 * Reads the framework's texts from the embedded resource under the base name below, looking each
 * one up by its key on every access.
 */
namespace Net.Tortevik.Destination.Resources
{
	/// <summary>
	/// The framework's texts (Strings.resx).
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// GetString uses the current UI culture and returns null for a missing key.
		/// </summary>
		private static readonly System.Resources.ResourceManager ResourceManager =
			new System.Resources.ResourceManager("Net.Tortevik.Destination.Resources.Strings", typeof(Strings).Assembly);

		public static string AuthCodeFormPrompt { get { return ResourceManager.GetString("AuthCodeFormPrompt"); } }

		public static string AuthCodeFormTitle { get { return ResourceManager.GetString("AuthCodeFormTitle"); } }

		public static string CancelButton { get { return ResourceManager.GetString("CancelButton"); } }

		public static string CleanupDays { get { return ResourceManager.GetString("CleanupDays"); } }

		public static string CleanupOlderThan { get { return ResourceManager.GetString("CleanupOlderThan"); } }

		/// <summary>
		/// LicenseProvider passes this to string.Format with the licence level as its argument.
		/// </summary>
		public static string LicenseName0 { get { return ResourceManager.GetString("LicenseName0"); } }

		public static string OkButton { get { return ResourceManager.GetString("OkButton"); } }

		public static string RemoteFileSizeVerified { get { return ResourceManager.GetString("RemoteFileSizeVerified"); } }
	}
}
