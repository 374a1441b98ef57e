using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The disk images that images.sh makes, once per test run, and the files it put on every volume.
    /// </summary>
    public static class TestImages
    {
        private static readonly Lazy<string> _folder = new Lazy<string>(Make);

        public static string Folder { get { return _folder.Value; } }

        public static string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public static byte[] Content(string fileName)
        {
            return File.ReadAllBytes(Path.Combine(Folder, "files", fileName));
        }

        private static string Make()
        {
            string folder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            string script = Path.Combine(AppContext.BaseDirectory, "images.sh");
            using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" \"" + folder + "\"") { RedirectStandardError = true }))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("images.sh failed: " + errors);
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
            return folder;
        }
    }

    /// <summary>
    /// Runs a test in a new empty working directory: the readers write their database, log, reports and Temp there.
    /// </summary>
    public sealed class WorkingDirectory : IDisposable
    {
        private readonly string _previous = Directory.GetCurrentDirectory();

        public WorkingDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "security-wd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public string Path { get; }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Tests that change the process-wide working directory or settings run one after another.
    /// </summary>
    [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
    public class WorkingDirectoryCollection
    {
    }
}
