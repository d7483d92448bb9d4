/*
 * Supplies a transformation string for each pair of old and new version numbers.
 */
namespace Net.Tortevik.BackupCore.Legacy
{
    public interface ITransformersProvider
    {
        string GetTransformationString(int oldVersion, int newVersion);
    }
}
