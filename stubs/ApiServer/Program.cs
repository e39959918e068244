// Backend stand-in: a small localhost server replacing the app's backend (not available here).
using System;
using System.IO;
using System.Threading;

namespace LearnAzure204.ApiServer
{
    public static class Program
    {
        public static int Main()
        {
            var url = Environment.GetEnvironmentVariable("LEARNAZURE204_API_URL") ?? "http://localhost:5204/api/";
            var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            using (var server = new BackendServer(url, seed))
            {
                try
                {
                    server.Start();
                }
                catch (System.Net.HttpListenerException ex)
                {
                    Console.Error.WriteLine($"Cannot listen on {server.Url}: {ex.Message}");
                    return 1;
                }
                Console.WriteLine("Backend stand-in listening on " + server.Url);

                // Runs until Ctrl+C or until killed; standard input is not read, so an input
                // at its end does not stop the server.
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
                Console.WriteLine("Backend stand-in stopped");
            }
            return 0;
        }
    }
}
