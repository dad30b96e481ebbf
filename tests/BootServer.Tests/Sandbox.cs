using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    /// <summary>
    /// Points the controller stand-in at a fresh copy of the sample controller folder.
    /// </summary>
    internal static class Sandbox
    {
        public static string Root { get; private set; }

        public static string Fresh()
        {
            string sample = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/controller");
            Root = Path.Combine(Path.GetTempPath(), "bootserver-" + Guid.NewGuid().ToString("N"));
            foreach (string dir in Directory.GetDirectories(sample, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(sample, Root));
            Directory.CreateDirectory(Root);
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(sample, Root));
            Environment.SetEnvironmentVariable("BOOTSERVER_CONTROLLER", Root);
            Directory.CreateDirectory("/temp");
            return Root;
        }

        /// <summary>Edits the stand-in's settings and state file.</summary>
        public static void Setting(string from, string to)
        {
            string ini = Path.Combine(Root, "controller.ini");
            File.WriteAllText(ini, File.ReadAllText(ini).Replace(from, to));
        }

        /// <summary>The value of a key in the stand-in's settings and state file.</summary>
        public static string State(string key)
        {
            return File.ReadAllLines(Path.Combine(Root, "controller.ini"))
                .Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).FirstOrDefault();
        }
    }
}
