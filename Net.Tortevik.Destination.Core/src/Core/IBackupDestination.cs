using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A place that stores backup files.
	/// </summary>
	public interface IBackupDestination : INotifyPropertyChanged
	{
		string Name { get; }

		/// <summary>
		/// What the destination shows of itself, such as the account and the path.
		/// </summary>
		string Text { get; }

		IDestinationConfiguration Configuration { get; set; }

		IDestinationConnection Connection { get; }

		IDestinationFiles Files { get; }

		IDestinationConsistency Consistency { get; }

		IDestinationTest Test { get; }

		IDestinationLogger Logger { get; }

		/// <summary>
		/// True while the destination works in the background, such as when it evaluates Text.
		/// </summary>
		bool IsBusy { get; }

		/// <summary>
		/// Checks that the destination may run now.
		/// </summary>
		/// <param name="message">Why it may not.</param>
		bool CheckExecution(out string message);
	}
}
