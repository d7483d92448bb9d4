using System;
using System.IO;
using System.Linq;
using System.Net;
using MySqlBF;
using Net.Tortevik.Destination.Core;

namespace Back.Tests
{
    /// <summary>
    /// Runs the program's commands and reads what the stand-ins (started by stubs/start, addresses in
    /// stubs/standins.env) were sent.
    /// </summary>
    internal static class Tools
    {
        public static string Get(string path)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(Environment.GetEnvironmentVariable("STANDINS_URL") + path);
            }
        }

        public static string Run(params string[] args)
        {
            var output = new StringWriter();
            Program.Run(args, output);
            return output.ToString();
        }

        /// <summary>Saves the job file with the one destination.</summary>
        public static void SaveJob(string jobFile, IDestinationConfiguration destination)
        {
            var job = new Job();
            job.Destinations.Add(destination);
            Program.SaveJob(jobFile, job);
        }

        public static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        public static string TempFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "Back.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>A new local file with the content.</summary>
        public static string LocalFile(string name, string content)
        {
            string path = TempFile(name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The names the list command gives for a folder and mask of the job's first destination.</summary>
        public static string[] ListedNames(string jobFile, string path, string mask)
        {
            return Run("list", jobFile, "1", path, mask).Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split('\t')[0]).ToArray();
        }
    }
}
