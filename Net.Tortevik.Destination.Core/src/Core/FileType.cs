namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The kind of a remote item; Dir, Folder and Directory all name a folder.
	/// </summary>
	public enum FileType
	{
		Unknown,
		File,
		Dir,
		Folder,
		Directory
	}
}
