namespace Net.Tortevik.BackupCore.License
{
    /// <summary>
    /// The kind of licence a key stands for; the default is an unpaid install.
    /// </summary>
    public enum LicenseType
    {
        Unlicensed
    }
}
