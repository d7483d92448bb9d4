using System.Collections.Generic;
using System.Threading.Tasks;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Checks a destination's configuration and keeps the messages about its problems.
	/// </summary>
	public interface IDestinationConsistency
	{
		IEnumerable<IConsistencyMessage> Messages { get; }

		void CheckConsistency();

		Task CheckConsistencyAsync();

		/// <summary>
		/// Adds a message from any thread, on the thread that created the consistency.
		/// </summary>
		void PostAddConsistencyMessage(IConsistencyMessage message);

		/// <summary>
		/// Removes a message from any thread, on the thread that created the consistency.
		/// </summary>
		void PostRemoveConsistencyMessage(IConsistencyMessage message);
	}
}
