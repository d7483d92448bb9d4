using Net.Tortevik.Destination.Resources;

namespace Net.Tortevik.Destination.License
{
	/// <summary>
	/// Names the licence levels for the user.
	/// </summary>
	public static class LicenseProvider
	{
		public static string GetLicenseName(int level)
		{
			return string.Format(Strings.LicenseName0, level);
		}
	}
}
