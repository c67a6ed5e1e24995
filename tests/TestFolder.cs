using System;
using System.IO;

namespace HPTests
{
    /// <summary>
    /// A new empty folder under the system temp folder, removed on Dispose.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public readonly string Path;

        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hptests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>Writes text to a file under the folder, making its folders.</summary>
        public string Write(string relativePath, string text)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
