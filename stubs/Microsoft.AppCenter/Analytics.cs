// Stand-in for the Microsoft.AppCenter.Analytics package (not served here): only the members this app calls.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Writes one line: AppCenter event: NAME {k=v, ...}
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.WriteLine("event", name, properties);
        }
    }
}
