using System.ComponentModel;
using System.Linq;
using System.Threading;
using Net.Tortevik.Destination.AzureStorage.Properties;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;
using LicenseProvider = Net.Tortevik.Destination.License.LicenseProvider;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Backup destination that writes data to Azure Storage.
	/// </summary>
	public class AzureStorageDestination : BackupDestinationBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageDestination"/>.
		/// </summary>
		public AzureStorageDestination()
		{
			// Name has a protected setter, so it is set through this instance helper rather than
			// by callers.
			InitializeInstance(this);
		}

		#endregion

		#region Private members

		/// <summary>
		/// Initializes a class instance.
		/// </summary>
		/// <param name="destination"></param>
		private static void InitializeInstance(AzureStorageDestination destination)
		{
			destination.Name = "Azure Storage";
		}

		#endregion

		#region IDestination members

		/// <summary>
		/// Gets destination text info.
		/// </summary>
		public override string Text
		{
			get
			{
				return _text;
			}
			protected set
			{
				// The event is raised only when the text really changes, so repeated evaluations
				// send no extra notifications.
				if (_text != value)
				{
					_text = value;
					RaisePropertyChanged("Text");
				}
			}
		}

		/// <summary>
		/// Evaluates Text value.
		/// </summary>
		private string EvaluateText()
		{
			var configuration = Configuration as AzureStorageConfiguration;
			if (configuration != null)
			{
				// Before account name and key are both set the placeholder message is shown; after
				// that it shows the container name, plus the path when one is given, e.g. "Azure
				// Storage: backups: daily".
				return configuration.ConfigurationInfo.IsSet
					? string.IsNullOrEmpty(configuration.Path)
						? string.Format("Azure Storage: {0}", configuration.ContainerName)
						: string.Format("Azure Storage: {0}: {1}", configuration.ContainerName, configuration.Path)
						: LocalStrings.ConfigurationNotSetMessage;
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets a destination name.
		/// </summary>
		public override string Name
		{
			get;
			protected set;
		}

		/// <summary>
		/// Creates destination connection object.
		/// </summary>
		/// <returns>Destination connection object.</returns>
		protected override IDestinationConnection CreateConnection()
		{
			return new AzureStorageConnection(this);
		}

		/// <summary>
		/// Creates destination consistency checking object.
		/// </summary>
		/// <returns>Destination consistency checking oject.</returns>
		protected override IDestinationConsistency CreateConsistency()
		{
			return new AzureStorageConsistency(this);
		}

		/// <summary>
		/// Creates destination files operation object.
		/// </summary>
		/// <returns>Destination files operations object.</returns>
		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new AzureStorageFiles(this);
		}

		/// <summary>
		/// Creates destination test object.
		/// </summary>
		/// <returns>Destination test object.</returns>
		protected override IDestinationTest CreateTest()
		{
			return new AzureStorageTest(this);
		}

		/// <summary>
		/// Executes checking the ability to operate.
		/// </summary>
		/// <param name="message">The cause of failed execution.</param>
		/// <returns>
		/// The result of execution checking.
		/// </returns>
		protected override bool DoCheckExecution(out string message)
		{
			var jobDescription = Configuration.JobDescription;
			// Blocks the calling thread, polling every 250 ms, until no active requests remain;
			// there is no timeout.
			while (jobDescription.ActiveRequests.Any())
			{
				Thread.Sleep(250);
			}
			// Only licensed mode is checked against the level; trial mode always passes, the same
			// rule used in AzureStorageConsistency.
			if (jobDescription.ExecutionMode == ApplicationExecutionMode.Licensed && jobDescription.LicenseLevel < LicenseLevel)
			{
				message = string.Format(LocalStrings.LicenseErrorMessage0Upgrade1,
					LicenseProvider.GetLicenseName(LicenseLevel),
					jobDescription.UpgradeUrl);
				return false;
			}
			message = string.Empty;
			return true;
		}

		/// <summary>
		/// Performs actions when the associated configuration is changing.
		/// </summary>
		/// <param name="configuration">
		/// The old associated configuration.
		/// </param>
		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			// Unsubscribes from the old configuration so its later changes no longer rewrite Text.
			base.OnConfigurationChanging(configuration);
			if (configuration != null)
			{
				configuration.PropertyChanged -= OnConfigurationPropertyChanged;
			}
		}

		/// <summary>
		/// Performs actions when the associated configuration is changed.
		/// </summary>
		/// <param name="configuration">
		/// The new associated configuration.
		/// </param>
		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);
			if (configuration != null)
			{
				configuration.PropertyChanged += OnConfigurationPropertyChanged;
				// Computed at once so Text is correct before any property of the new configuration
				// changes.
				Text = EvaluateText();
			}
		}

		/// <summary>
		/// Occurs when the associated configuration is changed.
		/// </summary>
		/// <param name="sender">
		/// Configuration.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
		/// </param>
		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Text = EvaluateText();
		}
		#endregion

		#region Public members

		/// <summary>
		/// Gets a license level provided for this destination.
		/// </summary>
		internal const int LicenseLevel = 3;

		#endregion

		#region Private fields

		private string _text;
		#endregion
	}
}
