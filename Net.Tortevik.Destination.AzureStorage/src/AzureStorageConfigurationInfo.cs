using System.ComponentModel;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Server specific configuration information. 
	/// </summary>
	public class AzureStorageConfigurationInfo : ConfigurationInfoBase<AzureStorageConfiguration>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageConfigurationInfo"/> class.
		/// </summary>
		/// <param name="configuration">
		/// The associated configuration.
		/// </param>
		public AzureStorageConfigurationInfo(AzureStorageConfiguration configuration)
			: base(configuration)
		{ }

		#endregion

		#region ConfigurationInfoBase members

		/// <summary>
		/// Executes additional code when configuation is setted.
		/// </summary>
		/// <param name="configuration">
		/// The configuration.
		/// </param>
		protected override void SetConfiguration(IDestinationConfiguration configuration)
		{
			// Subscribed here and removed in DropConfiguration; without the matching removal a
			// dropped configuration would keep updating IsSet on this instance.
			configuration.PropertyChanged += OnConfigurationPropertyChanged;

			// A configuration of another type gives null here, so IsSet comes out false rather
			// than throwing.
			IsSet = EvaluateIsSet(configuration as AzureStorageConfiguration);
		}

		/// <summary>
		/// Executes additional code when configuration is dropping.
		/// </summary>
		/// <param name="configuration"></param>
		protected override void DropConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged -= OnConfigurationPropertyChanged;
		}

		/// <summary>
		/// Occurs when configuration property is changed.
		/// </summary>
		/// <param name="sender">
		/// Configuration.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
		/// </param>
		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Events from any sender other than an AzureStorageConfiguration are ignored.
			var configuration = sender as AzureStorageConfiguration;
			if (configuration != null)
			{
				switch (e.PropertyName)
				{
					// Only the two properties that EvaluateIsSet reads trigger a new evaluation;
					// changes to the container name or path leave IsSet as it is.
					case "AccountName":
					case "AccessKey":
						IsSet = EvaluateIsSet(configuration);
						break;
				}
			}
		}

		/// <summary>
		/// Evaluates if configuration is setted up.
		/// </summary>
		/// <param name="configuration">
		/// The configuration.
		/// </param>
		/// <returns>
		/// Evaluated value. 
		/// </returns>
		private static bool EvaluateIsSet(AzureStorageConfiguration configuration)
		{
			// Both the account name and the access key must be non-empty; the container name is
			// not part of this check.
			return configuration != null &&
				!string.IsNullOrEmpty(configuration.AccountName) &&
				!string.IsNullOrEmpty(configuration.AccessKey);
		}

		/// <summary>
		/// Evaluates maximum size.
		/// </summary>
		/// <returns>
		/// The maximum file size.
		/// </returns>
		protected override long? DoGetMaxFileSize()
		{
			// 150 GB in bytes: 150 * 1024 * 1024 * 1024 = 161061273600.
			return 161061273600L/*150GB*/;
		}

		#endregion
	}
}
