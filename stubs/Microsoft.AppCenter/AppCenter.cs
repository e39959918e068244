// Stand-in for the Microsoft.AppCenter package (not served here): only the members this app calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// No service is contacted: tracked events and errors are written to standard output, one line each.
    /// </summary>
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        internal static void WriteLine(string kind, string text, IDictionary<string, string> properties, string extra = "")
        {
            var props = properties == null ? "{}"
                : "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            var line = $"AppCenter {kind}: {text} {props}{extra}";
            Console.WriteLine(line.Replace("\r", "").Replace("\n", "\\n"));
        }
    }
}
