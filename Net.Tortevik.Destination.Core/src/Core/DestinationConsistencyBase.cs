/*
 * Holds a destination's consistency messages in a locked list and lets checks run off the UI
 * thread. CheckConsistencyAsync runs DoCheckConsistency on the thread pool, and the Post* members
 * send adds and removes to the synchronization context captured at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Keeps the consistency messages of a destination; DoCheckConsistency adds and removes them.
	/// </summary>
	public abstract class DestinationConsistencyBase : IDestinationConsistency
	{
		private readonly List<IConsistencyMessage> _messages = new List<IConsistencyMessage>();

		/// <summary>
		/// The thread that created the consistency, where the Post* members add and remove.
		/// </summary>
		private readonly SynchronizationContext _context;

		protected DestinationConsistencyBase(IBackupDestination destination)
		{
			Destination = destination;
			_context = SynchronizationContext.Current;
		}

		public IBackupDestination Destination { get; private set; }

		#region IDestinationConsistency members

		public IEnumerable<IConsistencyMessage> Messages
		{
			get
			{
				lock (_messages)
				{
					// Returns a copy, so callers can enumerate it while other threads add or
					// remove messages.
					return _messages.ToArray();
				}
			}
		}

		public void CheckConsistency()
		{
			DoCheckConsistency();
		}

		public Task CheckConsistencyAsync()
		{
			return Task.Run(() => CheckConsistency());
		}

		public void PostAddConsistencyMessage(IConsistencyMessage message)
		{
			Post(() => AddMessage(message));
		}

		public void PostRemoveConsistencyMessage(IConsistencyMessage message)
		{
			Post(() => RemoveMessage(message));
		}

		#endregion

		#region Members for the destinations

		protected abstract void DoCheckConsistency();

		protected void AddMessage(IConsistencyMessage message)
		{
			lock (_messages)
			{
				// Duplicates are found with Equals; DefaultConsistencyMessage does not override
				// it, so two instances with the same code and text are both kept.
				if (!_messages.Contains(message))
				{
					_messages.Add(message);
				}
			}
		}

		protected void RemoveMessage(IConsistencyMessage message)
		{
			lock (_messages)
			{
				_messages.Remove(message);
			}
		}

		#endregion

		private void Post(System.Action action)
		{
			// With no context captured, as when the object is built on a thread-pool thread, the
			// action runs at once on the caller's thread.
			if (_context == null)
			{
				action();
			}
			else
			{
				_context.Post(x => action(), null);
			}
		}
	}
}
