// Stand-in for the Xamarin.Essentials package (device calls; not served here): only the members this app calls.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds the text in memory for this run.
    /// </summary>
    public static class Clipboard
    {
        static string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }
}
