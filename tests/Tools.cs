using System;
using System.IO;
using System.Net;
using MySqlBF;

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
    }
}
