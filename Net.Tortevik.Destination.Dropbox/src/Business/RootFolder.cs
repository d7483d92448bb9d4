/*
 * Names the two root folders, which ServiceConnection maps to URL segment names.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
	public enum RootFolder
	{
		Sandbox,
		Dropbox
	}
}
