// Stand-in for the Xamarin.Essentials package (device calls; not served here): only the members this app calls.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The folder named by LEARNAZURE204_DATA, else a LearnAzure204 folder in the temp folder; created if missing.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("LEARNAZURE204_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "LearnAzure204");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
