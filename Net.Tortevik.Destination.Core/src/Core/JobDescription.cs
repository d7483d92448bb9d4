using System.Collections.Generic;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The job description the host program fills in.
	/// </summary>
	public class JobDescription : IJobDescription
	{
		public JobDescription()
		{
			ActiveRequests = new List<object>();
		}

		public IEnumerable<object> ActiveRequests { get; set; }

		public ApplicationExecutionMode ExecutionMode { get; set; }

		public int LicenseLevel { get; set; }

		public string UpgradeUrl { get; set; }

		public string ProductName { get; set; }
	}
}
