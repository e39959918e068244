// Backend stand-in: a small localhost server replacing the app's backend (not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LearnAzure204.ApiServer
{
    /// <summary>
    /// Serves the routes of LearnAzure204.APIClient.Api from a seed file, in memory. Every user
    /// is unpaid; only GiveSubscription, called by a test, gives one a subscription.
    /// </summary>
    public class BackendServer : IDisposable
    {
        public const int PageSize = 5;

        private readonly object _gate = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly List<JObject> _users;
        private readonly List<JObject> _issues;
        private readonly List<JObject> _reviews;
        private readonly List<JObject> _notifications;
        private readonly Dictionary<string, JObject> _tokens = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _reviewStates = new Dictionary<string, JObject>();

        public string Url { get; }

        /// <summary>
        /// Where each served request is logged as "METHOD /path -> STATUS".
        /// </summary>
        public Action<string> Log { get; set; } = Console.WriteLine;

        public BackendServer(string prefix, string seedPath)
        {
            Url = prefix.TrimEnd('/') + "/";
            _basePath = new Uri(Url).AbsolutePath;
            _listener.Prefixes.Add(Url);

            var seed = JObject.Parse(File.ReadAllText(seedPath));
            _users = Objects(seed["users"]);
            _issues = Objects(seed["issues"]);
            _reviews = Objects(seed["reviews"]);
            _notifications = Objects(seed["notifications"]);

            // The seed dates notifications relative to the start, so they are always recent.
            var now = DateTime.UtcNow;
            foreach (var n in _notifications)
            {
                var daysAgo = (double?)n["days_ago"] ?? 0;
                n.Remove("days_ago");
                n["published_date"] = now.AddDays(-daysAgo).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        /// <summary>
        /// For tests only: gives the user a primary active subscription.
        /// </summary>
        public void GiveSubscription(string email)
        {
            lock (_gate)
            {
                var user = FindUser(email) ?? throw new ArgumentException("No such user: " + email);
                ((JArray)user["subscriptions"]).Add(new JObject
                {
                    ["is_primary"] = true,
                    ["plan_service"] = "rr",
                    ["plan_status"] = "active",
                    ["plan_type"] = "regular",
                    ["bill_length"] = "12",
                });
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            int status;
            JObject body;
            try
            {
                lock (_gate)
                {
                    (status, body) = Route(request);
                }
            }
            catch (JsonException)
            {
                (status, body) = (400, Message("Invalid JSON body."));
            }
            catch (Exception ex)
            {
                (status, body) = (500, Message(ex.Message));
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
            Log?.Invoke($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}");
        }

        private (int, JObject) Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            path = path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : path;
            var parts = path.Trim('/').ToLowerInvariant().Split('/');
            var method = request.HttpMethod;
            var route = method + " " + string.Join("/", parts);

            if (route == "POST auth")
            {
                return SignIn(ReadBody(request));
            }
            if (route == "GET notifications")
            {
                return Notifications(request.QueryString["since"]);
            }

            var isReviewState = method == "POST" && parts.Length == 3 && parts[0] == "reviews" && parts[2] == "state";
            var known = new[] { "GET issues", "GET reviews", "GET reviews/search", "PUT profile" };
            if (!known.Contains(route) && !isReviewState)
            {
                return (404, Message("No such route: " + method + " " + request.Url.AbsolutePath));
            }

            var token = request.Headers["Authorization"];
            token = token != null && token.StartsWith("Bearer ") ? token.Substring(7).Trim() : null;
            if (token == null || !_tokens.TryGetValue(token, out var user))
            {
                return (401, Message("Unauthorized"));
            }

            if (isReviewState)
            {
                return int.TryParse(parts[1], out var id) ? SetReviewState(user, id, ReadBody(request)) : (404, Message("Review not found."));
            }
            switch (route)
            {
                case "GET issues":
                    return (200, Data("issues", new JArray(_issues)));
                case "GET reviews":
                    return (200, Data("reviews", ReviewsFor(user, _reviews)));
                case "GET reviews/search":
                    return Search(user, request.QueryString["text"], request.QueryString["page"]);
                default:
                    return UpdateProfile(user, token, ReadBody(request));
            }
        }

        private (int, JObject) SignIn(JObject body)
        {
            var user = FindUser((string)body["email"]);
            if (user == null || (string)user["password"] != (string)body["password"])
            {
                return (400, Message("Invalid email or password."));
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return (200, Data("user", UserAnswer(user, token)));
        }

        private (int, JObject) Notifications(string since)
        {
            var from = DateTimeOffset.MinValue;
            if (!string.IsNullOrEmpty(since) &&
                !DateTimeOffset.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out from))
            {
                return (400, Message("Invalid date in since: " + since));
            }
            var list = _notifications.Where(n => DateTimeOffset.Parse((string)n["published_date"], CultureInfo.InvariantCulture) > from);
            return (200, Data("notifications", new JArray(list)));
        }

        private (int, JObject) Search(JObject user, string text, string pageText)
        {
            text = (text ?? "").Trim();
            var tagText = text.Replace(" ", "-");
            if (!int.TryParse(pageText ?? "1", out var page) || page < 1)
            {
                page = 1;
            }
            bool Has(JObject r, string field, string what) =>
                ((string)r[field] ?? "").IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0;
            var found = _reviews.Where(r => Has(r, "title", text) || Has(r, "study_title", text) ||
                Has(r, "author", text) || Has(r, "tags", text) || Has(r, "tags", tagText)).ToList();
            var answer = Data("reviews", ReviewsFor(user, found.Skip((page - 1) * PageSize).Take(PageSize)));
            answer["pagination"] = new JObject { ["total_pages"] = (found.Count + PageSize - 1) / PageSize };
            return (200, answer);
        }

        private (int, JObject) SetReviewState(JObject user, int id, JObject body)
        {
            if (!_reviews.Any(r => (int)r["id"] == id))
            {
                return (404, Message("Review not found."));
            }
            var state = StateOf(user, id);
            foreach (var field in new[] { "is_favorite", "is_text_downloaded", "is_audio_downloaded" })
            {
                if (body[field] != null && body[field].Type == JTokenType.Boolean)
                {
                    state[field] = (bool)body[field];
                }
            }
            return (200, new JObject { ["data"] = new JObject() });
        }

        private (int, JObject) UpdateProfile(JObject user, string token, JObject body)
        {
            foreach (var field in new[] { "first_name", "last_name", "job_title", "location", "notifications_enabled", "interest_categories" })
            {
                if (body[field] != null && body[field].Type != JTokenType.Null)
                {
                    user[field] = body[field].DeepClone();
                }
            }
            return (200, Data("user", UserAnswer(user, token)));
        }

        private JArray ReviewsFor(JObject user, IEnumerable<JObject> reviews)
        {
            var list = new JArray();
            foreach (var review in reviews)
            {
                var copy = (JObject)review.DeepClone();
                copy.Merge(StateOf(user, (int)review["id"]));
                list.Add(copy);
            }
            return list;
        }

        private JObject StateOf(JObject user, int reviewId)
        {
            var key = (string)user["email"] + "#" + reviewId;
            if (!_reviewStates.TryGetValue(key, out var state))
            {
                state = new JObject { ["is_favorite"] = false, ["is_text_downloaded"] = false, ["is_audio_downloaded"] = false };
                _reviewStates[key] = state;
            }
            return state;
        }

        private JObject UserAnswer(JObject user, string token)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            copy["token"] = token;
            copy["token_expires_date"] = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            return copy;
        }

        private JObject FindUser(string email) =>
            _users.FirstOrDefault(u => string.Equals((string)u["email"], email?.Trim(), StringComparison.OrdinalIgnoreCase));

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        private static List<JObject> Objects(JToken array) =>
            array == null ? new List<JObject>() : array.Children<JObject>().ToList();

        private static JObject Data(string name, JToken value) =>
            new JObject { ["data"] = new JObject { [name] = value } };

        private static JObject Message(string text) =>
            new JObject { ["message"] = text };
    }
}
