using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The connection to a destination: setting IsActive opens or closes it.
	/// </summary>
	public interface IDestinationConnection
	{
		bool IsActive { get; set; }

		/// <summary>
		/// True when the connection must be opened anew for each job.
		/// </summary>
		bool IsResetConnection { get; }

		event EventHandler OnConnecting;

		event EventHandler OnConnected;

		event EventHandler OnDisconnecting;

		event EventHandler OnDisconnected;
	}
}
