using System;
using System.IO;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// What follows from a configuration; keeps the destination's data outside the job file (its
	/// tokens and cached folder ids) in a settings file named after its DestinationId.
	/// </summary>
	public abstract class ConfigurationInfoBase<T> : NotifyPropertyChangedBase, IConfigurationInfo<T>
		where T : IDestinationConfiguration
	{
		#region Private fields

		/// <summary>
		/// The folder of the external data files.
		/// </summary>
		private static readonly string ExternalDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tortevik", "Destinations");

		private T _configuration;
		private bool _isSet;

		#endregion

		protected ConfigurationInfoBase(T configuration)
		{
			Configuration = configuration;
		}

		#region IConfigurationInfo members

		public T Configuration
		{
			get { return _configuration; }
			protected set
			{
				if (_configuration != null)
				{
					_configuration.PropertyChanged -= OnDestinationIdChanged;
					DropConfiguration(_configuration);
				}
				_configuration = value;
				if (_configuration != null)
				{
					SetConfiguration(_configuration);
					_configuration.PropertyChanged += OnDestinationIdChanged;
				}
			}
		}

		/// <summary>
		/// The external data belong to another destination once the id changes (as when the job file
		/// is read): the configuration is attached again to evaluate them.
		/// </summary>
		private void OnDestinationIdChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DestinationId")
			{
				DropConfiguration(_configuration);
				SetConfiguration(_configuration);
			}
		}

		public bool IsSet
		{
			get { return _isSet; }
			protected set
			{
				if (_isSet != value)
				{
					_isSet = value;
					RaisePropertyChanged("IsSet");
				}
			}
		}

		public long? MaxFileSize
		{
			get { return DoGetMaxFileSize(); }
			protected set
			{
				DoSetMaxFileSize(value);
				RaisePropertyChanged("MaxFileSize");
			}
		}

		public void SaveExternalCommonData(string key, string value)
		{
			ExternalData.SetString(key, value ?? string.Empty);
		}

		public string LoadExternalCommonData(string key, string defaultValue)
		{
			return ExternalData.GetString(key, defaultValue);
		}

		public bool ExistsExternalCommonData(string key)
		{
			return ExternalData.GetString(key, null) != null;
		}

		public void DeleteExternalCommonData(string key)
		{
			ExternalData.SetString(key, null);
		}

		#endregion

		#region Members for the destinations

		/// <summary>
		/// Attaches to the configuration.
		/// </summary>
		protected abstract void SetConfiguration(IDestinationConfiguration configuration);

		/// <summary>
		/// Detaches from the configuration.
		/// </summary>
		protected abstract void DropConfiguration(IDestinationConfiguration configuration);

		protected virtual long? DoGetMaxFileSize()
		{
			return null;
		}

		protected virtual void DoSetMaxFileSize(long? value)
		{ }

		#endregion

		private BackupCore.Settings.Settings ExternalData
		{
			get { return new BackupCore.Settings.Settings(Path.Combine(ExternalDataFolder, Configuration.DestinationId + ".xml")); }
		}
	}
}
