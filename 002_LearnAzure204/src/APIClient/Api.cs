/*
 * All requests go through Call. It blocks the UI, builds a request to BaseUrl plus a path, adds
 * the bearer token when one is held, sends any body as JSON and parses the reply into
 * ApiResponse<T>. The UI hooks BlockUI, UnblockUI, ShowError and GotoLogin are delegates assigned
 * from outside, and unset ones are skipped. Every failure is reported and then returns null, so
 * callers check the result instead of catching exceptions. The synchronous wrappers wait on Result
 * and hold their thread until the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LearnAzure204.APIClient
{
    /// <summary>
    /// JSON-over-HTTP client of the backend. The base URL comes from the LEARNAZURE204_API_URL
    /// setting (environment), by default a server on this machine.
    /// </summary>
    public class Api
    {
        public static Api Instance { get; } = new Api();

        /// <summary>
        /// The trailing slash is trimmed and one is added back, so "…/api" and "…/api/" both end in
        /// a single slash. Paths must therefore not start with one.
        /// </summary>
        public static string BaseUrl { get; set; } =
            (Environment.GetEnvironmentVariable("LEARNAZURE204_API_URL") ?? "http://localhost:5204/api/").TrimEnd('/') + "/";

        /// <summary>
        /// The test backend sends its lists oldest first.
        /// </summary>
        public static bool IsAzureTestApi { get; set; }

        /// <summary>
        /// One client for every call. A request running past 30 seconds throws
        /// TaskCanceledException, which Call catches.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Set by Auth. While it is null or empty, no Authorization header is sent.
        /// </summary>
        public string Token { get; set; }

        public Action BlockUI { get; set; }
        public Action UnblockUI { get; set; }
        public Action<ApiResponse> ShowError { get; set; }
        public Action GotoLogin { get; set; }

        public ApiResponse<IssuesData> GetIssues(IUIBridge bridge) =>
            Call<IssuesData>(HttpMethod.Get, "issues", null, bridge).Result;

        public ApiResponse<ReviewsData> GetReviews(IUIBridge bridge) =>
            Call<ReviewsData>(HttpMethod.Get, "reviews", null, bridge).Result;

        /// <summary>
        /// Passes no bridge, so the whole UI is blocked. A null text becomes empty, and escaping
        /// turns "a b" into "a%20b".
        /// </summary>
        public ApiResponse<ReviewsData> SearchPage(string text, int page) =>
            Call<ReviewsData>(HttpMethod.Get, $"reviews/search?text={Uri.EscapeDataString(text ?? "")}&page={page}", null, null).Result;

        /// <summary>
        /// A successful sign-in keeps the user's token for the calls that follow.
        /// </summary>
        public async Task<ApiResponse<UserData>> Auth(string email, string password, IUIBridge bridge)
        {
            var response = await Call<UserData>(HttpMethod.Post, "auth", new { email, password }, bridge);
            // Only a reply that carries a token replaces it, so a failed sign-in keeps any earlier
            // token.
            if (response?.data?.user?.token != null)
                Token = response.data.user.token;
            return response;
        }

        public Task<ApiResponse<object>> UpdateReviewState(int reviewId, bool isFavorite, bool isTextDownloaded, bool isAudioDownloaded) =>
            Call<object>(HttpMethod.Post, $"reviews/{reviewId}/state",
                new { is_favorite = isFavorite, is_text_downloaded = isTextDownloaded, is_audio_downloaded = isAudioDownloaded }, null);

        public Task<ApiResponse<UserData>> UpdateProfile(UserProfile profile) =>
            Call<UserData>(HttpMethod.Put, "profile", profile, null);

        /// <summary>
        /// A null since becomes DateTime.MinValue in round-trip form,
        /// "0001-01-01T00:00:00.0000000". A failed call yields null rather than an empty list.
        /// </summary>
        public List<Notification> GetNotifications(IUIBridge bridge, DateTime? since) =>
            Call<NotificationsData>(HttpMethod.Get, "notifications?since=" + Uri.EscapeDataString((since ?? DateTime.MinValue).ToString("o")), null, bridge)
                .Result?.data?.notifications;

        /// <summary>
        /// The given bridge (or, without one, the whole UI) is blocked for the call. A failed call
        /// hands the answer, or null when there is none, to ShowError; a 401 goes to the login.
        /// </summary>
        private async Task<ApiResponse<T>> Call<T>(HttpMethod method, string path, object body, IUIBridge bridge)
        {
            // Blocking happens before the try, and finally unblocks the same side, the bridge or
            // the whole UI.
            if (bridge != null) bridge.BlockContent(); else BlockUI?.Invoke();
            try
            {
                var request = new HttpRequestMessage(method, BaseUrl + path);
                if (!string.IsNullOrEmpty(Token))
                    request.Headers.Add("Authorization", "Bearer " + Token);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                // ConfigureAwait(false) may resume off the UI thread, so ShowError, GotoLogin and
                // the unblock hooks may run on a pool thread.
                using (var response = await _http.SendAsync(request).ConfigureAwait(false))
                {
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ApiResponse<T> result = null;
                    // A body that is not valid JSON leaves result null. Unless the status is 401,
                    // it is then reported as an error.
                    try { result = JsonConvert.DeserializeObject<ApiResponse<T>>(json); }
                    catch (JsonException) { }

                    // 401 is checked before the success test, so it always goes to the login and
                    // never to ShowError.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        GotoLogin?.Invoke();
                        return null;
                    }
                    // A success status with an unreadable body also counts as a failure.
                    if (!response.IsSuccessStatusCode || result == null)
                    {
                        ShowError?.Invoke(result);
                        return null;
                    }
                    return result;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Only network errors and cancellations, timeouts included, are caught here. Any
                // other exception reaches the caller after finally has run.
                ShowError?.Invoke(null);
                return null;
            }
            finally
            {
                if (bridge != null) bridge.UnblockContent(); else UnblockUI?.Invoke();
            }
        }
    }
}
