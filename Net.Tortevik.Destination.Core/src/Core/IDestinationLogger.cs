/*
 * Defines the logging calls a destination makes, and maps them one to one onto an NLog logger;
 * warnings and errors may carry an exception.
 */
using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The log of a destination.
	/// </summary>
	public interface IDestinationLogger
	{
		void LogDebug(string message);

		void LogInfo(string message);

		void LogWarning(string message);

		void LogWarning(string message, Exception exception);

		void LogWarning(Exception exception);

		void LogError(string message);

		void LogError(Exception exception);
	}

	/// <summary>
	/// Writes a destination's log through NLog, under the destination's name.
	/// </summary>
	public class DestinationLogger : IDestinationLogger
	{
		private readonly NLog.Logger _log;

		public DestinationLogger(IBackupDestination destination)
		{
			// The logger is named after the destination's full type name, so all destinations of
			// one type write under the same logger and NLog rules can filter by that name.
			_log = NLog.LogManager.GetLogger(destination.GetType().FullName);
		}

		public void LogDebug(string message)
		{
			_log.Debug(message);
		}

		public void LogInfo(string message)
		{
			_log.Info(message);
		}

		public void LogWarning(string message)
		{
			_log.Warn(message);
		}

		public void LogWarning(string message, Exception exception)
		{
			// NLog takes the exception first and the message second.
			_log.Warn(exception, message);
		}

		public void LogWarning(Exception exception)
		{
			_log.Warn(exception);
		}

		public void LogError(string message)
		{
			_log.Error(message);
		}

		public void LogError(Exception exception)
		{
			_log.Error(exception);
		}
	}
}
