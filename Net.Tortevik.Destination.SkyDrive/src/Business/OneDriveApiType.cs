namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// The API a stored token belongs to; kept with the token by its name.
    /// </summary>
    public enum OneDriveApiType
    {
        Live,
        Graph
    }
}
