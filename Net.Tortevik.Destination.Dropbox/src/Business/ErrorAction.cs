/*
 * Enumerates three error outcomes, Error, Abort and Retry, with no behaviour attached here.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
	public enum ErrorAction
	{
		Error,
		Abort,
		Retry
	}
}
