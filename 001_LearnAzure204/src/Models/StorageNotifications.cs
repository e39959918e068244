/*
 * Turns push notifications and backend notification records into rows of the local notifications
 * table, and keeps that table to a bounded size. The iOS and Android entry points map a title to a
 * type with TitleToType and take an issue number from the url. They then insert a new row, or
 * refresh a stored row that has the same text, type and url. SyncWithBackend fetches records newer
 * than the newest local one, normalizes each with NormalizeNotification, and inserts only records
 * not already stored. After writing, the notifications view is reloaded on the UI thread, but only
 * while a user is logged in.
 */
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Services;
using LearnAzure204.Views;
using Microsoft.AppCenter.Analytics;
using MethodBoundaryAspect;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using LearnAzure204.Models;

namespace LearnAzure204.Models
{
  public class StorageNotifications
  {
    /// <summary>
    /// Sample payloads in the iOS shape; AddTestNotification starts from the update one.
    /// </summary>
    public const string TestPayload_NewIssue = "{\"aps\":  { \"alert\": { \"title\": \"New Issue\", \"body\": \"Issue #30 has been released!\",}, \"url\": \"30\" } }";
    public const string TestPayload_Update = "{\"aps\":  { \"alert\": { \"title\": \"Update\", \"body\": \"New Masterclass out now! Recognising & Managing Rheumatology; with Alex Sample\",}, \"url\": \"https://example.com\" } }";

    public StorageNotifications()
    {

    }

    /// <summary>
    /// Mirrors the aps, alert and url nesting of an iOS push payload so JsonConvert can fill it
    /// directly.
    /// </summary>
    public class Payload_iOS
    {
      public Aps aps { get; set; } = new Aps();
      public class Aps
      {
        public Alert alert { get; set; } = new Alert();
        public string url { get; set; }

        public class Alert
        {
          public string title { get; set; }
          public string body { get; set; }
          public string subtitle { get; set; }
        }
      }
    }

    public class Payload_Android
    {
      public Data data { get; set; } = new Data();
      public class Data
      {
        public string message { get; set; }
        public string type { get; set; }
        public string url { get; set; }
      }
    }
    public static StorageNotifications Instance { get; } = new StorageNotifications();

    /// <summary>
    /// Maps a title to a stored type: null or blank gives "update", "New Issue" gives "new_issue",
    /// "Weekly Bonus" gives "bonus", and anything else is kept lower-cased, so "Update" also
    /// becomes "update". The issue test runs before the bonus test.
    /// </summary>
    private string TitleToType(string title)
    {
      if (string.IsNullOrWhiteSpace(title)) return "update";
      if (title.ToLower().Contains("issue")) return "new_issue";
      if (title.ToLower().Contains("bonus")) return "bonus";
      return title.ToLower();
    }

    [HandleExceptions]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddNotificaiton_iOS(string payload, bool onclick)
    {
      
      var parsed = JsonConvert.DeserializeObject<Payload_iOS>(payload);

      var type = TitleToType ( parsed.aps.alert.title );
      var text = parsed.aps.alert.body;
      var url  = parsed.aps.url;
      // Only "new_issue" can come out of TitleToType containing "issue", so this is true just for
      // issue notifications.
      var isIssue = type.ToLower().Contains("issue");

      Logger.Debug($"type: {type}\r\ntext: {text}\r\nurl: {url}\r\nissue: {isIssue}");

      int? issue = null;
      // For issues the url carries the issue number, as in url "30", which gives issue 30; a
      // non-numeric url leaves the issue null.
      if (isIssue && int.TryParse(url, out var i))
      {
        issue = i;
      }

      // Text, type and url together are the duplicate key, so a repeated push updates its row
      // instead of adding a second one.
      var existing = MainRepository.Notifications.FirstOrDefault(n => n.text == text && n.type == type && n.url == url);
      var obj = new MainRepository.LocalNotification
      {
        type = type,
        text = text,
        issue_id = issue,
        url = url,
        published_date = DateTime.Now,
        is_new = true
      };
      if (existing == null)
      {
        MainRepository._DB.Insert(obj);
      }
      else
      {
        // The predicate skips the id and any null value, so the stored row keeps its id while
        // published_date is moved to now and is_new is set back to true.
        existing.Map(obj, (value, name) => name != "id" && value != null);
        MainRepository._DB.Update(existing);
      }

      // The database write happens regardless of login; only the view refresh needs a logged-in
      // user.
      if (!StorageUsers.IsLoggedIn()) return;
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        NotificationsView.ViewModel.ReloadNotifications();
        // When the user opened the app from this notification, the newest entry is opened after
        // the list reloads.
        if (onclick) NotificationsView.ViewModel.OnRecentNotificationTapped();
      });
    }

    public void AddNotificaiton_Android(string text, string type, string url, bool clicked)
    {

      // The Android type argument goes through the same title mapping, so "New Issue" and
      // "new_issue" both end up as "new_issue".
      type = TitleToType(type);
      var isIssue = type.ToLower().Contains("issue");

      Logger.Debug($"type: {type}\r\ntext: {text}\r\nurl: {url}\r\nissue: {isIssue}");

      int? issue = null;
      if (isIssue && int.TryParse(url, out var i))
      {
        issue = i;
      }

      var existing = MainRepository.Notifications.FirstOrDefault(n => n.text == text && n.type == type && n.url == url);
      var obj = new MainRepository.LocalNotification
      {
        type = type,
        text = text,
        issue_id = issue,
        url = url,
        published_date = DateTime.Now,
        is_new = true
      };
      if (existing == null)
      {
        MainRepository._DB.Insert(obj);
      }
      else
      {
        existing.Map(obj, (value, name) => name != "id" && value != null);
        MainRepository._DB.Update(existing);
      }

      if (!StorageUsers.IsLoggedIn()) return;
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        NotificationsView.ViewModel.ReloadNotifications();
        if (clicked) NotificationsView.ViewModel.OnRecentNotificationTapped();
      });
    }

    public void AddTestNotification()
    {
      var parsed = JsonConvert.DeserializeObject<Payload_iOS>(TestPayload_Update);
      // A fresh GUID in the url changes the duplicate key, so each call inserts a new row instead
      // of refreshing the previous test row.
      parsed.aps.url = "https://google.com?q=" + Guid.NewGuid().ToString();
      string change = JsonConvert.SerializeObject(parsed);
      AddNotificaiton_iOS(change, false);
    }

    [HandleExceptions]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool NormalizeNotification(Notification n)
    {
      // Backend category, English description and notification_id take precedence over type, text
      // and id when they are present.
      if (!String.IsNullOrEmpty(n.category)) n.type = n.category;
      if (!string.IsNullOrEmpty(n.en_description)) n.text = n.en_description;
      if (n.notification_id != null) n.id = (int)n.notification_id;

      // Returning false makes SyncWithBackend skip records that have no type or no text.
      if (n.type == null || n.text == null) return false;

      // These checks are case-sensitive and run in order, so each later check sees the type the
      // earlier ones produced.
      if (n.type.Contains("issue")) n.type = "new_issue";
      if (n.type.Contains("bonus")) n.type = "bonus";
      if (n.type.Contains("event")) n.type = "update";

      // Looking for <a href="'...'">...</a>
      if (n.text.Contains("</a>"))
      {
        // The greedy group runs to the last double quote in the text; the target attribute that
        // can be caught with it is then removed from the url.
        string urlRegex = "href=\"(.*)\"";
        var match = Regex.Match(n.text, urlRegex);
        if (match.Success)
        {
          n.url = match.Groups[1].Value.Replace("\" target=\"_blank", "");
        }
        var anchorStart = n.text.IndexOf("<a");
        var anchorEnd = n.text.IndexOf("/a>");
        if (anchorStart >= 0 && anchorEnd > 0)
        {
          // The +3 keeps "/a>" in the span, so "Read <a href=\"x\">now</a>" becomes "Read here",
          // with url x.
          var urlPart = n.text.Substring(anchorStart, anchorEnd - anchorStart + 3);
          n.text = n.text.Replace(urlPart, "here");
        }
      }

      // Looking for [link url='...'][/link]
      if (n.text.Contains("[/link]"))
      {
        // For "See [link url='u']this[/link]" the url becomes u and the text becomes "See this".
        string urlRegex = "url='(.*)'";
        var match = Regex.Match(n.text, urlRegex);
        if (match.Success)
        {
          n.url = match.Groups[1].Value;
        }

        var linkOpen = n.text.IndexOf("[link");
        var linkClose = n.text.IndexOf(']', linkOpen);
        var linkEnd = n.text.IndexOf("[/link]");

        if (linkOpen >= 0 && linkClose > 0 && linkEnd > 0)
        {
          var text = n.text.Substring(linkClose + 1, linkEnd - linkClose - 1);
          // The +7 is the length of "[/link]", so the whole tag pair is replaced by its inner
          // text.
          var url = n.text.Substring(linkOpen, linkEnd - linkOpen + 7);
          n.text = n.text.Replace(url, text).Trim();
        }
      }

      int issue;
      // All digits in the text are joined, so "Issue #30 is out" gives 30; if parsing fails,
      // issue_id keeps its previous value.
      if (n.type == "new_issue" && int.TryParse(new string(n.text.Where(Char.IsDigit).ToArray()), out issue))
      {
        n.issue_id = issue;
      }

      return true;
    }
    public void SyncWithBackend()
    {
      var latest = MainRepository.Notifications.OrderByDescending(n => n.published_date).FirstOrDefault()?.published_date;
      // With no local rows, the fetch starts 32 days back.
      if (latest == null) latest = DateTime.Now.AddDays(-32);

      var remote = Api.Instance.GetNotifications(DummyUIBridge.Instance, latest);
      if (remote == null || !remote.Any()) return;

      foreach (var n in remote)
      {
        if (!NormalizeNotification(n)) continue;

        // Rows that are already stored are left as they are here, unlike the push path, which
        // refreshes them.
        var existing = MainRepository.Notifications.FirstOrDefault(x => x.text == n.text && n.type == x.type && n.url == x.url);
        if (existing != null) continue;

        var not = new MainRepository.LocalNotification
        {
          remote_notification_id = n.id,
          type = n.type,
          text = n.text,
          issue_id = n.issue_id,
          url = n.url,
          published_date = n.published_date,
          is_new = n.user_read == true ? false : true
        };
        MainRepository._DB.Insert(not);
      }

      if (!StorageUsers.IsLoggedIn()) return;

      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        NotificationsView.ViewModel.ReloadNotifications();
      });
    }
    public void CleanupOldNotifications()
    {
      // Keeps the 50 newest rows by published_date; with 53 rows, the 3 oldest are deleted.
      if (MainRepository.Notifications.Count() <= 50) return;

      foreach (var n in MainRepository.Notifications.ToList().OrderByDescending(n => n.published_date).Skip(50))
      {
        var not = MainRepository.Notifications.FirstOrDefault(x => x.id == n.id);
        if (not != null) MainRepository._DB.Delete(not);
      }
    }
  }
}
