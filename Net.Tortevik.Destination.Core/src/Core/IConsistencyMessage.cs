/*
 * Describes a consistency problem by code, kind, text and priority, with DefaultConsistencyMessage
 * as a plain holder whose text alone can change after construction.
 */
namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A problem of a destination's configuration that the user is shown.
	/// </summary>
	public interface IConsistencyMessage
	{
		string Code { get; }

		ConsistencyType Type { get; }

		/// <summary>
		/// Settable, so the wording shown can change while the code, kind and priority stay fixed.
		/// </summary>
		string Text { get; set; }

		int Priority { get; }
	}

	public enum ConsistencyType
	{
		Error,
		Warning,
		HardConsistency,
		AlertOnly
	}

	public enum Priority
	{
		Tiny
	}

	public class DefaultConsistencyMessage : IConsistencyMessage
	{
		/// <summary>
		/// Leaves the priority at 0, the value of Priority.Tiny.
		/// </summary>
		public DefaultConsistencyMessage(string code, ConsistencyType type, string text)
			: this(code, type, text, 0)
		{ }

		public DefaultConsistencyMessage(string code, ConsistencyType type, string text, int priority)
		{
			Code = code;
			Type = type;
			Text = text;
			Priority = priority;
		}

		public string Code { get; private set; }

		public ConsistencyType Type { get; private set; }

		public string Text { get; set; }

		public int Priority { get; private set; }
	}
}
