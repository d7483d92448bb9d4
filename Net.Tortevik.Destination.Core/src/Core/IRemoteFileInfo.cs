/*
 * Describes items a destination's search returns; the Default classes are settable holders that a
 * destination fills in.
 */
using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A remote file or folder found by a search.
	/// </summary>
	public interface IRemoteFileInfo
	{
		string Name { get; }

		string Path { get; }

		FileType Type { get; }

		IRemoteFileAttributes Attributes { get; }
	}

	public interface IRemoteFileAttributes
	{
		DateTime? CreatedDateTime { get; }

		DateTime? UpdatedDateTime { get; }
	}

	public class DefaultRemoteFileInfo : IRemoteFileInfo
	{
		public string Name { get; set; }

		public string Path { get; set; }

		public FileType Type { get; set; }

		/// <summary>
		/// May be null; KeepInfo.Keeps then keeps the file, and otherwise dates it by
		/// UpdatedDateTime, falling back to CreatedDateTime.
		/// </summary>
		public IRemoteFileAttributes Attributes { get; set; }
	}

	public class DefaultRemoteFileAttributes : IRemoteFileAttributes
	{
		public DateTime? CreatedDateTime { get; set; }

		public DateTime? UpdatedDateTime { get; set; }
	}
}
