using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Data;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The settings of one destination; the job file keeps the properties marked for XML.
	/// </summary>
	public abstract class DestinationConfigurationBase : NotifyPropertyChangedBase, IDestinationConfiguration
	{
		#region Private fields

		private IConfigurationInfo<IDestinationConfiguration> _configurationInfo;
		private Control _configurationControl;
		private Guid _destinationId;

		#endregion

		protected DestinationConfigurationBase()
		{
			DestinationId = Guid.NewGuid();
			KeepInfo = new KeepInfo();
			CheckSizeAfterUploading = true;
		}

		#region IDestinationConfiguration members

		public abstract string Name { get; }

		/// <summary>
		/// Identifies the destination; its data outside the job file is kept under it.
		/// </summary>
		[XmlAttribute("DestinationId")]
		public Guid DestinationId
		{
			get { return _destinationId; }
			set
			{
				if (_destinationId != value)
				{
					_destinationId = value;
					RaisePropertyChanged("DestinationId");
				}
			}
		}

		public IConfigurationInfo<IDestinationConfiguration> ConfigurationInfo
		{
			get { return _configurationInfo ?? (_configurationInfo = DoCreateConfigurationInfo()); }
		}

		public JobDescription JobDescription { get; set; }

		[XmlElement("KeepInfo")]
		public KeepInfo KeepInfo { get; set; }

		/// <summary>
		/// Compares the size of each uploaded file with the local one.
		/// </summary>
		[XmlAttribute("CheckSizeAfterUploading")]
		public bool CheckSizeAfterUploading { get; set; }

		public Control ConfigurationControl
		{
			get { return _configurationControl ?? (_configurationControl = CreateConfigurationControl()); }
		}

		public IBackupDestination CreateDestination()
		{
			return DoCreateDestination();
		}

		/// <summary>
		/// Copies the members every destination has; the destinations copy their own after.
		/// </summary>
		public virtual void CopyTo(IDestinationConfiguration configuration)
		{
			var target = (DestinationConfigurationBase)configuration;
			target.DestinationId = DestinationId;
			target.JobDescription = JobDescription;
			target.KeepInfo = new KeepInfo {Enabled = KeepInfo.Enabled, Days = KeepInfo.Days};
			target.CheckSizeAfterUploading = CheckSizeAfterUploading;
		}

		public IDestinationConfiguration Clone()
		{
			var result = CreateClone();
			CopyTo(result);
			return result;
		}

		#endregion

		#region Members for the destinations

		protected abstract IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo();

		protected abstract IBackupDestination DoCreateDestination();

		protected abstract Control CreateConfigurationControl();

		/// <summary>
		/// Creates an empty configuration of the same kind, for Clone.
		/// </summary>
		protected abstract DestinationConfigurationBase CreateClone();

		#endregion
	}
}
