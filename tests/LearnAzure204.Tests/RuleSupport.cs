using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LearnAzure204.APIClient;
using LearnAzure204.ApiServer;
using LearnAzure204.DAL;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// The app booted once on the device stand-in, for the rule tests, and the table and API
    /// state they put back when done.
    /// </summary>
    static class RuleSupport
    {
        static readonly Lazy<LearnAzure204.Device.Phone> _phone = new Lazy<LearnAzure204.Device.Phone>(() =>
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LEARNAZURE204_DATA")))
            {
                var dir = Directory.CreateTempSubdirectory("learnazure204-rules-").FullName;
                Environment.SetEnvironmentVariable("LEARNAZURE204_DATA", dir);
            }
            return LearnAzure204.Device.Phone.Boot();
        });

        public static LearnAzure204.Device.Phone Phone => _phone.Value;

        public static T OnMain<T>(Func<T> func) => Phone.Invoke(func);

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Empties the table; on dispose its earlier rows come back with their ids.
        /// </summary>
        public static IDisposable KeepRows<T>() where T : new()
        {
            var rows = MainRepository._DB.Table<T>().ToList();
            MainRepository._DB.DeleteAll<T>();
            return Restore(() =>
            {
                MainRepository._DB.DeleteAll<T>();
                foreach (var row in rows)
                {
                    MainRepository._DB.InsertOrReplace(row);
                }
            });
        }

        /// <summary>
        /// Keeps Api's base URL, token and callbacks; on dispose they are put back.
        /// </summary>
        public static IDisposable KeepApi()
        {
            var api = Api.Instance;
            var (url, token, block, unblock, error, login) = (Api.BaseUrl, api.Token, api.BlockUI, api.UnblockUI, api.ShowError, api.GotoLogin);
            return Restore(() =>
            {
                Api.BaseUrl = url;
                (api.Token, api.BlockUI, api.UnblockUI, api.ShowError, api.GotoLogin) = (token, block, unblock, error, login);
            });
        }

        /// <summary>
        /// Runs the action once, on dispose.
        /// </summary>
        public static IDisposable Restore(Action undo) => new Undo(undo);

        sealed class Undo : IDisposable
        {
            Action _undo;

            public Undo(Action undo)
            {
                _undo = undo;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _undo, null)?.Invoke();
            }
        }
    }

    /// <summary>
    /// The backend stand-in on a free port with Api pointed at it; the Api is put back on dispose.
    /// </summary>
    sealed class Backend : IDisposable
    {
        readonly IDisposable _api = RuleSupport.KeepApi();
        /// <summary>
        /// Each request the server has served, as it logs it.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        public BackendServer Server { get; }

        public Backend(string seedPath = null)
        {
            var url = "http://localhost:" + RuleSupport.FreePort() + "/api/";
            Server = new BackendServer(url, seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            Server.Log = line =>
            {
                lock (Log)
                {
                    Log.Add(line);
                    Monitor.PulseAll(Log);
                }
            };
            Server.Start();
            Api.BaseUrl = url;
        }

        /// <summary>
        /// A backend whose seed holds only the given notifications (JSON objects, dated days_ago).
        /// </summary>
        public static Backend WithNotifications(string notificationsJson)
        {
            var path = Path.Combine(Path.GetTempPath(), "learnazure204-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, "{ \"notifications\": " + notificationsJson + " }");
            try
            {
                return new Backend(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Signs in through the app's client, as the login page does; the client keeps the token.
        /// </summary>
        public UserProfile SignIn(string email = "student@example.com", string password = "Azure204!")
        {
            var user = Api.Instance.Auth(email, password, DummyUIBridge.Instance).GetAwaiter().GetResult()?.data?.user;
            return user?.token != null ? user : throw new InvalidOperationException("sign-in failed");
        }

        /// <summary>
        /// Waits until the server has logged a line starting with the text (e.g. "PUT /api/profile -> 200").
        /// </summary>
        public bool WaitForLog(string start, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            lock (Log)
            {
                while (!Log.Any(l => l.StartsWith(start)) && DateTime.UtcNow < end)
                {
                    Monitor.Wait(Log, TimeSpan.FromMilliseconds(100));
                }
                return Log.Any(l => l.StartsWith(start));
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            _api.Dispose();
        }
    }
}
