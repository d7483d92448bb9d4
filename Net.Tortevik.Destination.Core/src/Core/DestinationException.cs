using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// An error of a destination, with its code.
	/// </summary>
	public class DestinationException : Exception
	{
		public DestinationException(int code, string message)
			: this(code, message, null, true)
		{ }

		public DestinationException(int code, string message, Exception innerException)
			: this(code, message, innerException, true)
		{ }

		public DestinationException(int code, string message, bool canRetry)
			: this(code, message, null, canRetry)
		{ }

		/// <param name="code">The error code.</param>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The cause.</param>
		/// <param name="canRetry">False when trying the operation again cannot help.</param>
		public DestinationException(int code, string message, Exception innerException, bool canRetry)
			: base(message, innerException)
		{
			Code = code;
			CanRetry = canRetry;
		}

		public DestinationException(DestinationError error, string message)
			: this((int)error, message)
		{ }

		public DestinationException(DestinationError error, string message, Exception innerException)
			: this((int)error, message, innerException)
		{ }

		public DestinationException(DestinationError error, string message, bool canRetry)
			: this((int)error, message, canRetry)
		{ }

		public DestinationException(DestinationError error, string message, Exception innerException, bool canRetry)
			: this((int)error, message, innerException, canRetry)
		{ }

		public int Code { get; private set; }

		public bool CanRetry { get; private set; }
	}
}
