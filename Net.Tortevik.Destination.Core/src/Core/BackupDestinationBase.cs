
/*
 * Implements the parts of IBackupDestination that all destinations share. The connection,
 * consistency, file and test objects are built by the subclass's factory methods on first read and
 * then reused, and the logger is built the same way. Changing the configuration runs the subclass
 * hooks around the swap and then raises a change notification, and IsBusy raises one as well. The
 * cached helpers are never reset, so a change of configuration does not rebuild them.
 */
namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A destination whose connection, consistency, files and test are created on first use.
	/// </summary>
	public abstract class BackupDestinationBase : NotifyPropertyChangedBase, IBackupDestination
	{
		#region Private fields

		private IDestinationConfiguration _configuration;
		private IDestinationConnection _connection;
		private IDestinationConsistency _consistency;
		private IDestinationFiles _files;
		private IDestinationTest _test;
		private IDestinationLogger _logger;
		private bool _isBusy;

		#endregion

		#region IBackupDestination members

		public virtual string Name { get; protected set; }

		public virtual string Text { get; protected set; }

		public IDestinationConfiguration Configuration
		{
			get { return _configuration; }
			set
			{
				// This is a reference comparison on the interface, so assigning the same object
				// again runs no hooks and raises no event.
				if (_configuration != value)
				{
					// The changing hook sees the configuration that is about to be replaced, and
					// the changed hook sees the new one once it is stored. Listeners are notified
					// only after both hooks have run.
					OnConfigurationChanging(_configuration);
					_configuration = value;
					OnConfigurationChanged(_configuration);
					RaisePropertyChanged("Configuration");
				}
			}
		}

		public IDestinationConnection Connection
		{
			// If CreateConnection returns null, nothing is cached, and the next read calls it
			// again; the other lazy properties behave the same way.
			get { return _connection ?? (_connection = CreateConnection()); }
		}

		public IDestinationConsistency Consistency
		{
			get { return _consistency ?? (_consistency = CreateConsistency()); }
		}

		public IDestinationFiles Files
		{
			get { return _files ?? (_files = CreateDestinationFiles()); }
		}

		public IDestinationTest Test
		{
			get { return _test ?? (_test = CreateTest()); }
		}

		public IDestinationLogger Logger
		{
			// The logger is given this destination and lives as long as it does.
			get { return _logger ?? (_logger = new DestinationLogger(this)); }
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (_isBusy != value)
				{
					_isBusy = value;
					RaisePropertyChanged("IsBusy");
				}
			}
		}

		public bool CheckExecution(out string message)
		{
			// The public check hands off to the overridable DoCheckExecution, so a subclass
			// replaces only that method.
			return DoCheckExecution(out message);
		}

		#endregion

		#region Members for the destinations

		protected abstract IDestinationConnection CreateConnection();

		protected abstract IDestinationConsistency CreateConsistency();

		protected abstract IDestinationFiles CreateDestinationFiles();

		protected abstract IDestinationTest CreateTest();

		/// <summary>
		/// Checks that the destination may run now; any destination may by default.
		/// </summary>
		protected virtual bool DoCheckExecution(out string message)
		{
			// The default allows every run and returns an empty message, never null.
			message = string.Empty;
			return true;
		}

		/// <param name="configuration">The configuration being replaced.</param>
		protected virtual void OnConfigurationChanging(IDestinationConfiguration configuration)
		{ }

		/// <param name="configuration">The new configuration.</param>
		protected virtual void OnConfigurationChanged(IDestinationConfiguration configuration)
		{ }

		#endregion
	}
}
