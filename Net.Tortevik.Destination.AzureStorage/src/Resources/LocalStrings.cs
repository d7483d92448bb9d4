/*
 * Gives typed access to the Azure Storage destination's texts. Each property looks up its own key
 * in the LocalStrings resource set of this assembly when it is read, so the text follows the
 * current UI culture of the calling thread. The key strings must match the resource names exactly;
 * for a key that is not there, GetString returns null instead of throwing.
 */
namespace Net.Tortevik.Destination.AzureStorage.Resources
{
	/// <summary>
	/// The destination's texts (LocalStrings.resx).
	/// </summary>
	internal static class LocalStrings
	{
		/// <summary>
		/// The base name is the namespace-qualified name of the embedded resource. If no resource
		/// exists under it, the first GetString throws MissingManifestResourceException rather than
		/// returning null.
		/// </summary>
		private static readonly System.Resources.ResourceManager ResourceManager =
			new System.Resources.ResourceManager("Net.Tortevik.Destination.AzureStorage.Resources.LocalStrings", typeof(LocalStrings).Assembly);

		/// <summary>
		/// Nothing is cached here: every read goes back to the ResourceManager, which keeps the
		/// resource sets it has already loaded.
		/// </summary>
		internal static string AccessKeyLabel { get { return ResourceManager.GetString("AccessKeyLabel"); } }

		internal static string AccountNameLabel { get { return ResourceManager.GetString("AccountNameLabel"); } }

		internal static string AzureStorageConfigurationName { get { return ResourceManager.GetString("AzureStorageConfigurationName"); } }

		internal static string ConfigurationNotSetMessage { get { return ResourceManager.GetString("ConfigurationNotSetMessage"); } }

		internal static string ConsistencyAccessKeyIsEmpty { get { return ResourceManager.GetString("ConsistencyAccessKeyIsEmpty"); } }

		internal static string ConsistencyAccountNameIsEmpty { get { return ResourceManager.GetString("ConsistencyAccountNameIsEmpty"); } }

		internal static string ConsistencyContainerNameCase { get { return ResourceManager.GetString("ConsistencyContainerNameCase"); } }

		internal static string ConsistencyContainerNameIsEmpty { get { return ResourceManager.GetString("ConsistencyContainerNameIsEmpty"); } }

		internal static string ConsistencyContainerNameLength { get { return ResourceManager.GetString("ConsistencyContainerNameLength"); } }

		internal static string ConsistencyContainerNameRule { get { return ResourceManager.GetString("ConsistencyContainerNameRule"); } }

		internal static string ContainerNameLabel { get { return ResourceManager.GetString("ContainerNameLabel"); } }

		internal static string DestinationExceptionMessage { get { return ResourceManager.GetString("DestinationExceptionMessage"); } }

		internal static string DestinationTestSuccess { get { return ResourceManager.GetString("DestinationTestSuccess"); } }

		internal static string DestinationTestTitle { get { return ResourceManager.GetString("DestinationTestTitle"); } }

		internal static string FilesSizeNotEqualsMessage { get { return ResourceManager.GetString("FilesSizeNotEqualsMessage"); } }

		internal static string LicenseErrorMessage0Upgrade1 { get { return ResourceManager.GetString("LicenseErrorMessage0Upgrade1"); } }

		internal static string PathLabel { get { return ResourceManager.GetString("PathLabel"); } }

		/// <summary>
		/// Like the other properties, this one reads its key anew each time, so a change of UI
		/// culture shows on the next read.
		/// </summary>
		internal static string UseHttpsCheckBox { get { return ResourceManager.GetString("UseHttpsCheckBox"); } }
	}
}
