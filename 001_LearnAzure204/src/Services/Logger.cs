using System;
using System.Collections.Generic;

namespace LearnAzure204.Services
{
    /// <summary>
    /// Keeps every log line in memory and writes each to the console.
    /// </summary>
    public static class Logger
    {
        private static readonly List<string> _lines = new List<string>();

        public static void Log(string text, Exception exception = null, string level = "INFO")
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {text}" + (exception == null ? "" : Environment.NewLine + exception);
            lock (_lines)
                _lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Debug(string text) => Log(text, null, "DEBUG");

        public static void Error(string text, Exception exception = null) => Log(text, exception, "ERROR");

        public static void Error(Exception exception) => Log(exception?.Message, exception, "ERROR");

        /// <summary>
        /// The newest log text, at most maxChars characters long.
        /// </summary>
        public static string GetLogs(int maxChars)
        {
            string text;
            lock (_lines)
                text = string.Join(Environment.NewLine, _lines);
            return text.Length > maxChars ? text.Substring(text.Length - maxChars) : text;
        }
    }
}
