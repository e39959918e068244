// Stand-in for the Microsoft.AppCenter.Crashes package (not served here): only the members this app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Kept as set; this stand-in has no crash reports to attach anything to.
        /// </summary>
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

#pragma warning disable CS0067 // No crash report is ever sent here, so these are never raised.
        public static event EventHandler SendingErrorReport;
        public static event EventHandler SentErrorReport;
        public static event EventHandler FailedToSendErrorReport;
#pragma warning restore CS0067

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        public static Task<bool> HasReceivedMemoryWarningInLastSessionAsync() => Task.FromResult(false);

        /// <summary>
        /// Writes one line: AppCenter error: Type: message {k=v, ...} [attachments: file names]
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null,
            params ErrorAttachmentLog[] attachments)
        {
            var extra = attachments == null || attachments.Length == 0 ? ""
                : " [attachments: " + string.Join(", ", attachments.Select(a => a.FileName)) + "]";
            AppCenter.WriteLine("error", exception.GetType().Name + ": " + exception.Message, properties, extra);
        }
    }

    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
