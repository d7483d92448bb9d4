namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// How the host program runs: the licence checks of the destinations depend on it.
	/// </summary>
	public enum ApplicationExecutionMode
	{
		Trial,
		Licensed,
		Job,
		Administering,
		FreeStandard,
		Edge
	}
}
