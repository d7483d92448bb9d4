namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A control that edits a destination's configuration.
	/// </summary>
	public interface IConfigurationControl
	{
		IDestinationConfiguration Configuration { get; set; }

		/// <summary>
		/// Writes what the control shows into the configuration.
		/// </summary>
		void UpdateConfiguration();

		int LicenseLevel { get; set; }
	}
}
