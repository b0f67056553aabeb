using System;
using System.IO;

namespace Melkhior.Helper
{
    /// <summary>
    /// The game's folders under the user's application data, made on demand, and the stamped file
    /// names written into them.
    /// </summary>
    public static class FileHelper
    {
        public static string GetLogFolder() => GetFolder("Logs");

        public static string GetDiagnosticsFolder() => GetFolder("Diagnostics");

        public static string GetScoreFolder() => GetFolder("Scores");

        public static string GetFolder(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelkhiorsMansion", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// One file a day, e.g. "20261214_Log.txt".
        /// </summary>
        public static string GetDateStampedFilename(string filename) => DateTime.Now.ToString("yyyyMMdd") + "_" + filename;

        /// <summary>
        /// One file a write, e.g. "20261214_230512_042_Score.bin".
        /// </summary>
        public static string GetDateTimeStampedFilename(string filename) => DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + filename;
    }
}
