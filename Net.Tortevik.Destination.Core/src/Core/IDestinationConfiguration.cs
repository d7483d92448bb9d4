using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Data;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The settings of one destination, as the job file keeps them.
	/// </summary>
	public interface IDestinationConfiguration : INotifyPropertyChanged
	{
		string Name { get; }

		Guid DestinationId { get; }

		IConfigurationInfo<IDestinationConfiguration> ConfigurationInfo { get; }

		JobDescription JobDescription { get; set; }

		/// <summary>
		/// How long the backups on the destination are kept.
		/// </summary>
		KeepInfo KeepInfo { get; }

		bool CheckSizeAfterUploading { get; }

		/// <summary>
		/// The control that edits this configuration.
		/// </summary>
		Control ConfigurationControl { get; }

		IBackupDestination CreateDestination();

		void CopyTo(IDestinationConfiguration configuration);

		IDestinationConfiguration Clone();
	}
}
