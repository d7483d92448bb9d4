/*
 * Binds an Azure Storage configuration to the edit boxes of this control. Setting Configuration
 * copies the configuration's values into the boxes and hands its KeepInfo to the cleanup control,
 * and UpdateConfiguration writes the trimmed box texts back. The cleanup control writes its
 * changes into that KeepInfo as they happen, so only the account, key, container, path and scheme
 * wait for UpdateConfiguration.
 */
using System.Windows.Forms;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Edits the account, access key, container, path and scheme of an Azure Storage destination,
	/// and how long its backups are kept.
	/// </summary>
	public partial class AzureStorageConfigurationControl : UserControl, IConfigurationControl
	{
		private IDestinationConfiguration _configuration;

		public AzureStorageConfigurationControl()
		{
			InitializeComponent();
			// The designer sets no texts or image, so they are loaded here from the resources,
			// after InitializeComponent has created the controls.
			logoPictureBox.Image = Properties.Resources.AzureStorage_100;
			accountNameLabel.Text = LocalStrings.AccountNameLabel;
			accessKeyLabel.Text = LocalStrings.AccessKeyLabel;
			containerNameLabel.Text = LocalStrings.ContainerNameLabel;
			pathLabel.Text = LocalStrings.PathLabel;
			useHttpsCheckBox.Text = LocalStrings.UseHttpsCheckBox;
		}

		#region IConfigurationControl members

		public IDestinationConfiguration Configuration
		{
			get { return _configuration; }
			set
			{
				_configuration = value;
				// Any other configuration type, or null, leaves the text boxes as they were and
				// gives the cleanup control null, which disables it.
				var configuration = value as AzureStorageConfiguration;
				cleanupConfigControl1.KeepInfo = configuration != null ? configuration.KeepInfo : null;
				if (configuration != null)
				{
					accountNameTextBox.Text = configuration.AccountName;
					accessKeyTextBox.Text = configuration.AccessKey;
					containerNameTextBox.Text = configuration.ContainerName;
					pathTextBox.Text = configuration.Path;
					useHttpsCheckBox.Checked = configuration.UseHttps;
				}
			}
		}

		public void UpdateConfiguration()
		{
			// The setter must first have been given an AzureStorageConfiguration: another type
			// throws InvalidCastException here, and null fails at the next line.
			var configuration = (AzureStorageConfiguration)Configuration;
			// Trimming means " name " is stored as "name"; the fields below are trimmed the same
			// way.
			configuration.AccountName = accountNameTextBox.Text.Trim();
			configuration.AccessKey = accessKeyTextBox.Text.Trim();
			configuration.ContainerName = containerNameTextBox.Text.Trim();
			configuration.Path = pathTextBox.Text.Trim();
			configuration.UseHttps = useHttpsCheckBox.Checked;
		}

		public int LicenseLevel { get; set; }

		#endregion
	}
}
