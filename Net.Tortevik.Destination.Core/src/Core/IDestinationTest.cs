namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Tries a destination out.
	/// </summary>
	public interface IDestinationTest
	{
		void Test();

		string TestSuccessfullyText { get; }

		string TestTitle { get; }
	}
}
