/*
 * Turns writes to IsActive into open and close calls on the destination, with events around each:
 * setting true raises OnConnecting, calls OpenConnection, sets the flag and raises OnConnected,
 * and setting false does the same with the disconnect members. Setting the value it already has
 * does nothing.
 */
using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A connection that opens when IsActive is set and closes when it is cleared.
	/// </summary>
	public abstract class DestinationConnectionBase : IDestinationConnection
	{
		private bool _isActive;

		protected DestinationConnectionBase(IBackupDestination destination)
		{
			Destination = destination;
		}

		public IBackupDestination Destination { get; private set; }

		#region IDestinationConnection members

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive == value)
				{
					return;
				}
				if (value)
				{
					Raise(OnConnecting);
					// If OpenConnection throws, the flag stays false and OnConnected is not
					// raised, although OnConnecting already was.
					OpenConnection();
					_isActive = true;
					Raise(OnConnected);
				}
				else
				{
					Raise(OnDisconnecting);
					CloseConnection();
					_isActive = false;
					Raise(OnDisconnected);
				}
			}
		}

		public bool IsResetConnection
		{
			get { return DoGetIsResetConnection(); }
		}

		public event EventHandler OnConnecting;

		public event EventHandler OnConnected;

		public event EventHandler OnDisconnecting;

		public event EventHandler OnDisconnected;

		#endregion

		#region Members for the destinations

		protected abstract void OpenConnection();

		protected abstract void CloseConnection();

		protected virtual bool DoGetIsResetConnection()
		{
			return false;
		}

		#endregion

		private void Raise(EventHandler handler)
		{
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
