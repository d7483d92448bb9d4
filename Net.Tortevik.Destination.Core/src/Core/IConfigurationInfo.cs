using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// What follows from a configuration, and the destination's data kept outside the job file.
	/// </summary>
	public interface IConfigurationInfo<out T> : INotifyPropertyChanged
		where T : IDestinationConfiguration
	{
		T Configuration { get; }

		bool IsSet { get; }

		long? MaxFileSize { get; }

		void SaveExternalCommonData(string key, string value);

		string LoadExternalCommonData(string key, string defaultValue);

		bool ExistsExternalCommonData(string key);

		void DeleteExternalCommonData(string key);
	}
}
