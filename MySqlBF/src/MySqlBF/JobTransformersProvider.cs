using System;
using System.IO;
using Net.Tortevik.BackupCore.Legacy;

namespace MySqlBF
{
    /// <summary>
    /// Gives the XSLT step the program ships for each older job file version (Transformations\Job{old}To{new}.xslt).
    /// </summary>
    public class JobTransformersProvider : ITransformersProvider
    {
        public string GetTransformationString(int oldVersion, int newVersion)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Transformations",
                                                 string.Format("Job{0}To{1}.xslt", oldVersion, newVersion)));
        }
    }
}
