/*
 * Lets derived classes raise PropertyChanged by property name; with no subscriber the call does
 * nothing.
 */
using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Raises PropertyChanged for the framework's base classes.
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			// The local copy keeps an unsubscribe on another thread from emptying the event
			// between the check and the call.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
