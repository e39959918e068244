// Stand-in for the Xamarin.Essentials package (device calls; not served here): only the members this app calls.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Nothing to hand the URL to here: prints "Launcher: opening URL".
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Launcher: opening " + uri);
            return Task.CompletedTask;
        }
    }
}
