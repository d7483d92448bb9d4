using System;
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Utils
{
	public static class ExceptionTool
	{
		/// <summary>
		/// The messages of the exception and of its inner exceptions, one a line.
		/// </summary>
		public static string GetFullMessage(this Exception exception)
		{
			var messages = new List<string>();
			for (var e = exception; e != null; e = e.InnerException)
			{
				messages.Add(e.Message);
			}
			return string.Join(Environment.NewLine, messages);
		}
	}
}
