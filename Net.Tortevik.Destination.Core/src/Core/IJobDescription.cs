using System.Collections.Generic;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// What the host program tells its destinations about the job and the licence it runs under.
	/// </summary>
	public interface IJobDescription
	{
		/// <summary>
		/// The requests still running for the job; a destination waits for them before it runs.
		/// </summary>
		IEnumerable<object> ActiveRequests { get; }

		ApplicationExecutionMode ExecutionMode { get; }

		int LicenseLevel { get; }

		string UpgradeUrl { get; }

		string ProductName { get; }
	}
}
