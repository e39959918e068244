/*
 * Reports app usage and errors to App Center Analytics and Crashes. Init must run first: it logs,
 * starts App Center, records the user id, sends a "Launch" event with device and screen details,
 * then wires crash-report attachments and handlers. The shared static _userId and IsAnonymous
 * decide whether a "User" property goes with events and errors, while IsTrackingDisabled is
 * checked only by the launch event. Methods marked HandleExceptions log and swallow their
 * exceptions, and Init uses the alert variant instead. Feedback is sent twice, as a tracked error
 * carrying the log and as an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LearnAzure204.DAL;
using MethodBoundaryAspect.Fody.Attributes;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Diagnostics;

namespace LearnAzure204
{
    public abstract class AC
    {
        /// <summary>
        /// When true, ToPropsWithUser and GetUserIdProp leave the user id out of event and error
        /// properties.
        /// </summary>
        public static bool IsAnonymous { get; set; }
        public static bool IsTrackingDisabled { get; set; }

        private static List<string> _choosenCategories = new List<string>();

        private static Stopwatch _readReviewClock = new Stopwatch();
        private static Stopwatch _audioClock = new Stopwatch();
        private static string _searchTerm;

        private static string _downloadReviewTitle;
        private static string _downloadAudioTitle;
        /// <summary>
        /// Kept until SetUserId gets a non-blank id; being non-empty, it is still sent as "User"
        /// unless IsAnonymous is set.
        /// </summary>
        private static string _userId = "<not logged in>";
        private static string _favoriteReview;
        private static string _currentReadReviewTitle;
        private static string _currentAudioTitle;
        private static string _markAsReadReview;

        [HandleExceptions]
        private static void TrackLaunch()
        {
            // Only the launch event honours this flag; feedback and error tracking below ignore
            // it.
            if (IsTrackingDisabled)
            {
                return;
            }

            # region [Get Real Screen Size]
            // package: Xamarin.Essentials

            var dInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // Density turns physical pixels into device-independent units for "Viewport", e.g.
            // 1080x1920 at density 3 gives 360x640.
            var density = dInfo.Density;

            #endregion [Get Real Screen Size]


            #region Analytics Event Track: On Launch

            // ToPropsWithUser appends "User" after these pairs, so none of them may be named
            // "User" or Add would throw.
            var props = ToPropsWithUser(
                           ("Version", Xamarin.Essentials.AppInfo.VersionString),
                           ("Device Model", Xamarin.Essentials.DeviceInfo.Model),
                           ("Device Idiom", Xamarin.Essentials.DeviceInfo.Idiom.ToString()),
                           ("Device Name", Xamarin.Essentials.DeviceInfo.Name),
                           ("OS", $"{Xamarin.Essentials.DeviceInfo.Platform} v{Xamarin.Essentials.DeviceInfo.Version}"),
                           ("Screen size", $"{dInfo.Width}x{dInfo.Height}"),
                           ("Viewport", $"{(dInfo.Width / density)}x{(dInfo.Height / density)}")
                       );

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Launch", props);

            #endregion
        }

        [HandleExceptions]
        private static void TrackFeedback(string text)
        {
            var props = ToProps(
                           ("Text", text)
                       );

            Analytics.TrackEvent("Feedback", props);

        }

        [HandleExceptionsAlert]
        public static void Init(string userId)
        {
            Services.Logger.Log("Initializing AppCenter for " + userId);
            // Starting App Center first lets SetUserId, TrackLaunch and InitCrashes reach the
            // services they call.
            AppCenter.Start("ios={ios-app-secret};" + "android={android-app-secret};", typeof(Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            SetUserId(userId);
            TrackLaunch();
            InitCrashes(userId);
        }

        [HandleExceptions]
        private static void InitCrashes(string userId)
        {
            // Fixed once per Init, so every crash report of this session names its log the same;
            // the time uses underscores, e.g. "u1_<date> 14_05_09.log".
            var fileName = userId + "_" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".log";

            // The callback runs per report, so the log text is read when a report is prepared, not
            // at Init.
            Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments = (report) =>
                new[] { ErrorAttachmentLog.AttachmentWithText(Services.Logger.GetLogs(1048576), fileName) };

            Microsoft.AppCenter.Crashes.Crashes.SendingErrorReport += (sender, e) =>
              { Services.Logger.Log("Sending Crashes Report"); };

            Microsoft.AppCenter.Crashes.Crashes.SentErrorReport += (sender, e) =>
              { Services.Logger.Log("Crash Report Sent"); };

            Microsoft.AppCenter.Crashes.Crashes.FailedToSendErrorReport += (sender, e) =>
              { Services.Logger.Log("Failed to send crash report - " + e.ToString()); };

            // This async lambda finishes after InitCrashes returns, so HandleExceptions cannot
            // catch its failures; the empty catch keeps them from escaping.
            Device.BeginInvokeOnMainThread(async () =>
             {
                 try
                 {
                     // A previous crash or memory warning is re-sent as a marker error, with the
                     // user id when one is allowed.
                     if (await Microsoft.AppCenter.Crashes.Crashes.HasCrashedInLastSessionAsync())
                     {
                         Microsoft.AppCenter.Crashes.Crashes.TrackError(
                             new HasCrashedInLastSessionException(),
                             GetUserIdProp());
                     }

                     if (await Microsoft.AppCenter.Crashes.Crashes.HasReceivedMemoryWarningInLastSessionAsync())
                     {
                         Microsoft.AppCenter.Crashes.Crashes.TrackError(
                             new HasReceivedMemoryWarningInLastSessionException(),
                             GetUserIdProp());
                     }
                 }
                 catch
                 { }
             });
        }

        public static void SetUserId(string userId)
        {
            // Blank ids are ignored and the previous id stays, at first the "<not logged in>"
            // value.
            if (string.IsNullOrWhiteSpace(userId))
            {
                return;
            }

            _userId = userId;
            AppCenter.SetUserId(userId);
        }

        /// <summary>
        /// ToDictionary throws on duplicate keys, e.g. two ("Text", …) pairs; in TrackError that is
        /// swallowed by HandleExceptions and nothing is reported.
        /// </summary>
        private static Dictionary<string, string> ToProps(params (string x, string y)[] props) =>
            props.ToDictionary(x => x.x, y => y.y);

        /// <summary>
        /// Adds "User" only when not anonymous and the id is non-empty; a caller pair named "User"
        /// makes Add throw.
        /// </summary>
        private static Dictionary<string, string> ToPropsWithUser(params (string x, string y)[] props)
        {
            var p = props.ToDictionary(x => x.x, y => y.y);
            if (!IsAnonymous)
            {
                if (!String.IsNullOrEmpty(_userId))
                {
                    p.Add("User", _userId);
                }
            }

            return p;
        }
        /// <summary>
        /// Returns null rather than an empty dictionary, so crash calls then carry no properties at
        /// all.
        /// </summary>
        private static Dictionary<string, string> GetUserIdProp()
        {
            if (IsAnonymous)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(_userId))
            {
                return null;
            }

            return ToProps(
               ("User", _userId)
            );
        }

        /// <summary>
        /// Caller properties are sent as given; no user id is added here, unlike launch and
        /// feedback.
        /// </summary>
        [HandleExceptions]
        public static void TrackError(Exception ex, params (string x, string y)[] props)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, ToProps(props));
        }

        [HandleExceptions]
        public static void SendFeedaback(string text)
        {
            // Unlike InitCrashes, the name is built at each call from the current id and time.
            var fileName = _userId + "_" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".log";

            var attachments = new[]
                { ErrorAttachmentLog.AttachmentWithText(Services.Logger.GetLogs(1048576), fileName) };

            // The feedback text becomes the exception message, so it arrives as an error report
            // with the log attached.
            Microsoft.AppCenter.Crashes.Crashes.TrackError(new FEEDBACKException(text), GetUserIdProp(), attachments);

            TrackFeedback(text);
        }

        class SendLogsFromAppException : Exception
        {
            public SendLogsFromAppException() { }
        }

        class FEEDBACKException : Exception
        {
            public FEEDBACKException(string msg) : base(msg) { }
        }

        class HasCrashedInLastSessionException : Exception
        {
            public HasCrashedInLastSessionException() { }
        }

        class HasReceivedMemoryWarningInLastSessionException : Exception
        {
            public HasReceivedMemoryWarningInLastSessionException() { }
        }

        public class SubscriptionExpiredException : Exception
        {
            public SubscriptionExpiredException() { }
        }
    }
}
