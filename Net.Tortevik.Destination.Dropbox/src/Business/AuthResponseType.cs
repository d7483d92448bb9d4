/*
 * Lists the two response types an authorization request can ask for.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
	public enum AuthResponseType
	{
		Token,
		Code
	}
}
