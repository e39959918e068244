/*
 * Lists the notifications of the shared NotificationViewModel. A tapped row's binding context is
 * its notification, which is passed to OpenNotification.
 */
using System;
using LearnAzure204.DAL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : ContentView
    {
        public static NotificationViewModel ViewModel => NotificationViewModel.Instance;

        public NotificationsView()
        {
            InitializeComponent();
            // All instances bind to the same model, so the badge and the overlay stay in step.
            BindingContext = ViewModel;
        }

        void Notification_Tapped(object sender, EventArgs e)
        {
            ViewModel.OpenNotification((sender as BindableObject).BindingContext as MainRepository.LocalNotification);
        }
    }
}
