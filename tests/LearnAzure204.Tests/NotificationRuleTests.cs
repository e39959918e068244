/*
 * Checks how StorageNotifications stores notifications. Pushes arrive through App's iOS and
 * Android payload entry points, and server notifications arrive through SyncWithBackend with a
 * payload set on Backend. Each test runs inside RuleSupport.KeepRows<LocalNotification>() and then
 * reads the rows from the Notifications table. The assertions cover the type taken from a push
 * title or server category, the issue id, text with link markup removed, a repeated push reusing
 * its row, and trimming the table to its newest 50 rows.
 */
using System;
using System.Linq;
using LearnAzure204.Models;
using Newtonsoft.Json;
using Xunit;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// StorageNotifications: pushes reach it through the App's platform entry points, server
    /// notifications through SyncWithBackend against the backend stand-in.
    /// </summary>
    [Collection("Rules")]
    public class NotificationRuleTests
    {
        public NotificationRuleTests()
        {
            _ = RuleSupport.Phone;
        }

        /// <summary>
        /// Builds the iOS payload shape, an aps object holding the alert title and body plus the
        /// url, and hands it to the iOS entry point.
        /// </summary>
        static void PushIos(string title, string body, string url)
        {
            var payload = JsonConvert.SerializeObject(new { aps = new { alert = new { title, body }, url } });
            App.Add_iOS_NotificationPayload(payload, false);
        }

        /// <summary>
        /// The title decides the type regardless of case, and a blank title gives update. Only a
        /// url that is a plain number, such as 30, becomes issue_id; a link leaves it null.
        /// </summary>
        [Theory]
        [InlineData("New Issue", "30", "new_issue", 30)]
        [InlineData("New issue", "https://learn.microsoft.com/x", "new_issue", null)]
        [InlineData("Bonus questions", "https://learn.microsoft.com/x", "bonus", null)]
        [InlineData("Event", "https://learn.microsoft.com/x", "event", null)]
        [InlineData(" ", "https://learn.microsoft.com/x", "update", null)]
        public void Push_TakesTypeFromTitle_AndIssueOnlyFromNumericUrl(string title, string url, string type, int? issue)
        {
            using (RuleSupport.KeepRows<LocalNotification>())
            {
                PushIos(title, "Body text", url);

                // Each push yields exactly one row. The body goes to text, the url is stored as
                // given, and the row starts as new.
                var row = Assert.Single(Notifications.ToList());
                Assert.Equal(type, row.type);
                Assert.Equal(issue, row.issue_id);
                Assert.Equal("Body text", row.text);
                Assert.Equal(url, row.url);
                Assert.True(row.is_new);
            }
        }

        [Theory]
        [InlineData("ios")]
        [InlineData("android")]
        public void RepeatedPush_UpdatesTheSameRow_AsNewAndNewest(string platform)
        {
            // Android's entry point takes the body before the title, then the url.
            void Push()
            {
                if (platform == "ios")
                {
                    PushIos("Update", "Practice set refreshed", "https://learn.microsoft.com/p");
                }
                else
                {
                    App.AddAndroidNotificationPayload("Practice set refreshed", "Update", "https://learn.microsoft.com/p");
                }
            }

            using (RuleSupport.KeepRows<LocalNotification>())
            {
                Push();
                var first = Assert.Single(Notifications.ToList());
                // The first row is marked read, dated three days back and saved, so the second
                // push has to reset both values visibly.
                first.is_new = false;
                first.published_date = DateTime.Now.AddDays(-3);
                _DB.Update(first);

                // The same title, body and url arrive again. The existing row is updated instead
                // of a second row being inserted.
                Push();

                var row = Assert.Single(Notifications.ToList());
                Assert.Equal(first.id, row.id);
                Assert.Equal("update", row.type);
                Assert.True(row.is_new);
                // The repeat sets is_new again and moves published_date to the time of the second
                // push.
                Assert.True(row.published_date > DateTime.Now.AddMinutes(-1));
            }
        }

        /// <summary>
        /// An HTML anchor is replaced by the word here, even when it has its own text, and its href
        /// becomes url. A [link url=...] tag keeps its inner text and supplies the url. The _event
        /// suffix of a category is dropped, and only the new_issue case gets an issue_id, the 28 in
        /// its description.
        /// </summary>
        [Theory]
        [InlineData("new_issue_event", "Issue 28 is out. Read it <a href=\"https://learn.microsoft.com/x\" target=\"_blank\">online</a>",
            "new_issue", "Issue 28 is out. Read it here", "https://learn.microsoft.com/x", 28)]
        [InlineData("bonus", "Bonus set on Cosmos DB. See the [link url='https://learn.microsoft.com/cosmos']Docs[/link]",
            "bonus", "Bonus set on Cosmos DB. See the Docs", "https://learn.microsoft.com/cosmos", null)]
        [InlineData("update_event", "New questions in 2 sections.", "update", "New questions in 2 sections.", null, null)]
        [InlineData("bonus", "<a href=\"https://learn.microsoft.com/b\">Bonus set</a> is ready",
            "bonus", "here is ready", "https://learn.microsoft.com/b", null)]
        [InlineData("bonus", "[link url='https://learn.microsoft.com/d']Docs[/link] are ready",
            "bonus", "Docs are ready", "https://learn.microsoft.com/d", null)]
        public void SyncWithBackend_StoresServerNotificationNormalized(string category, string description,
            string type, string text, string url, int? issue)
        {
            // The server notification has id 7, which must end up in remote_notification_id.
            var notifications = JsonConvert.SerializeObject(new[]
            {
                new { id = 7, category, en_description = description, days_ago = 1 },
            });
            using (RuleSupport.KeepRows<LocalNotification>())
            using (Backend.WithNotifications(notifications))
            {
                StorageNotifications.Instance.SyncWithBackend();

                var row = Assert.Single(Notifications.ToList());
                Assert.Equal(type, row.type);
                Assert.Equal(text, row.text);
                Assert.Equal(url, row.url);
                Assert.Equal(issue, row.issue_id);
                Assert.Equal(7, row.remote_notification_id);
                Assert.True(row.is_new);
            }
        }

        [Fact]
        public void CleanupOldNotifications_KeepsTheNewest50()
        {
            using (RuleSupport.KeepRows<LocalNotification>())
            {
                var now = DateTime.Now;
                // Inserted out of date order, so the id order is not the age order.
                foreach (var age in Enumerable.Range(0, 55).Select(k => k * 7 % 55))
                {
                    // The ages k*7 mod 55 for k from 0 to 54 cover each value from 0 to 54 exactly
                    // once, because 7 and 55 share no factor. For example, k=1 gives 7 and k=8
                    // gives 56 mod 55 = 1. The age is both the minutes before now and the row's
                    // text.
                    _DB.Insert(new LocalNotification { type = "update", text = "n" + age, published_date = now.AddMinutes(-age) });
                }

                StorageNotifications.Instance.CleanupOldNotifications();

                var kept = Notifications.ToList().Select(n => n.text).OrderBy(t => t).ToList();
                // The rows aged 0 to 49 minutes survive and the five oldest go. Texts are compared
                // sorted, so the order of the surviving rows does not matter.
                Assert.Equal(Enumerable.Range(0, 50).Select(age => "n" + age).OrderBy(t => t), kept);
            }
        }
    }
}
