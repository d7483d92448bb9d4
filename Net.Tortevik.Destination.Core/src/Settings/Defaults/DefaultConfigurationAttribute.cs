using System;

namespace Net.Tortevik.Destination.Settings.Defaults
{
	/// <summary>
	/// Marks a configuration property that has a default setting: its name, its default value, and
	/// whether it is kept encrypted.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DefaultConfigurationAttribute : Attribute
	{
		public DefaultConfigurationAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public bool IsEncrypted { get; set; }

		public string DefaultValue { get; set; }
	}
}
