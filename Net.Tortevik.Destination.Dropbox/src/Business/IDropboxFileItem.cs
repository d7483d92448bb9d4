/*
 * Contract for a file entry: its path, its modification time and a folder flag.
 */
using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
	public interface IDropboxFileItem
	{
		String Path { get; set; }
		DateTime Modified { get; set; }
		Boolean IsDir { get; set; }
	}
}
