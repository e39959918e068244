/*
 * One shared instance keeps the stored notifications newest first, together with the badge values
 * bound to them. ReloadNotifications reads MainRepository again and raises the derived badge
 * properties. OpenNotification saves a notification as read, reloads, hides the overlay and
 * navigates to WebPage. BellTapped only shows the overlay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LearnAzure204.DAL;
using LearnAzure204.ViewModels;
using Xamarin.Forms;

namespace LearnAzure204.Views
{
    /// <summary>
    /// The stored notifications, newest first, for the RootHeader badge and the NotificationsView
    /// overlay. The badge counts the unread ones.
    /// </summary>
    public class NotificationViewModel : ViewModelBase
    {
        public static NotificationViewModel Instance { get; } = new NotificationViewModel();

        private bool _isNotificationsVisible;
        private List<MainRepository.LocalNotification> _notifications = new List<MainRepository.LocalNotification>();

        public NotificationViewModel()
        {
            BellTapped = new Command(() => IsNotificationsVisible = true);
        }

        public bool IsNotificationsVisible
        {
            get => _isNotificationsVisible;
            set => SetProperty(ref _isNotificationsVisible, value);
        }

        public List<MainRepository.LocalNotification> Notifications
        {
            get => _notifications;
            private set => SetProperty(ref _notifications, value);
        }

        /// <summary>
        /// This and the badge properties below have no setters, so ReloadNotifications raises them
        /// by hand.
        /// </summary>
        public bool HasNotifications => Notifications.Any();

        /// <summary>
        /// Counts only the unread notifications, those with is_new set.
        /// </summary>
        private int NewCount => Notifications.Count(n => n.is_new);

        /// <summary>
        /// Capped for the badge, so 5 unread shows "5" and 150 shows "99+".
        /// </summary>
        public string NotificationCountText => NewCount > 99 ? "99+" : NewCount.ToString();

        /// <summary>
        /// A single character gets size 11, and two or more get 8, so "7" is 11 while "12" and
        /// "99+" are 8.
        /// </summary>
        public double NotificationsCountFontSize => NotificationCountText.Length > 1 ? 8 : 11;

        public ICommand BellTapped { get; }

        public void ReloadNotifications()
        {
            // Takes a snapshot of the repository's notifications and sorts it by published_date,
            // latest first. The setter then raises Notifications.
            Notifications = MainRepository.Notifications.ToList()
                .OrderByDescending(n => n.published_date)
                .ToList();
            OnPropertyChanged(nameof(HasNotifications));
            OnPropertyChanged(nameof(NotificationCountText));
            OnPropertyChanged(nameof(NotificationsCountFontSize));
        }

        public void OnRecentNotificationTapped()
        {
            // After the sort, the first item is the newest. An empty list does nothing.
            var newest = Notifications.FirstOrDefault();
            if (newest != null)
                OpenNotification(newest);
        }

        /// <summary>
        /// Marks the notification read and opens its URL in WebPage.
        /// </summary>
        public void OpenNotification(MainRepository.LocalNotification notification)
        {
            // The flag is saved before reloading, so the reloaded list already holds it as read
            // and the unread count drops.
            notification.is_new = false;
            MainRepository._DB.Update(notification);
            ReloadNotifications();
            IsNotificationsVisible = false;
            WebPage.Show(notification.url, "Notification");
        }
    }
}
