using System;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Data
{
	/// <summary>
	/// How long the backups on a destination are kept: when enabled, those older than Days are
	/// deleted after each backup.
	/// </summary>
	public class KeepInfo
	{
		public KeepInfo()
		{
			Days = 30;
		}

		[XmlAttribute("Enabled")]
		public bool Enabled { get; set; }

		[XmlAttribute("Days")]
		public int Days { get; set; }

		/// <summary>
		/// Whether the remote file is still kept at the given time; local and UTC times are both
		/// compared in UTC.
		/// </summary>
		public bool Keeps(IRemoteFileInfo file, DateTime now)
		{
			var date = file.Attributes == null
				? null
				: file.Attributes.UpdatedDateTime ?? file.Attributes.CreatedDateTime;
			return !Enabled || file.Type != FileType.File || date == null
				|| date.Value.ToUniversalTime() >= now.ToUniversalTime().AddDays(-Days);
		}
	}
}
