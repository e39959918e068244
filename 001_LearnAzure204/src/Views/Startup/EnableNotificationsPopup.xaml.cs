/*
 * Shows a full-screen startup popup that asks the user to allow notifications, using the
 * Rg.Plugins.Popup navigation stack. Show builds the page, keeps it in a static field and pushes
 * it. Each button calls Hide, which clears that field and pops all popups, and then goes to the
 * main shell page. The Okay button first asks the platform for permission.
 */
using System;
using System.Threading.Tasks;
using LearnAzure204.Services;
using Rg.Plugins.Popup.Services;
using LearnAzure204.Models;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnableNotificationsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public static EnableNotificationsPopup _activePopup;

        public EnableNotificationsPopup()
        {
            InitializeComponent();
            // Safe area is turned off so the popup covers the whole screen, and on iPhone X or
            // later the close button is moved down 60 and left 30.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);

            if (Utils.IsIPhoneXorLater())
            {
                _closeBtn.Margin = new Xamarin.Forms.Thickness(0, 60, 30, 0);
            }
        }

        #region Static methods
        public async static Task Show()
        {
            var page = new EnableNotificationsPopup();          
            _activePopup = page;

            await PopupNavigation.Instance.PushAsync(page);
        }

        public static void Hide()
        {
            try
            {
                _activePopup = null;
                // An empty popup stack returns early, so PopAllAsync runs only when there is
                // something to pop.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                    return;

                PopupNavigation.Instance.PopAllAsync();
            }
            catch
            {

            }
        }    
        #endregion

        #region Event Handlers  
        void CloseButton_Clicked(object sender, EventArgs e)
        {
            Hide();
            AppShell.GotoMain();
        }

        public static void EnableNotifications()
        {
            // A refusal is logged, but only a granted permission is saved to user storage.
            bool enabled = PlatformDelegates.AllowNotifications();
            Logger.Log("Notifications " + (enabled ? "enabled" : "not enabled"));
            if (enabled)
                StorageUsers.SaveNotificationsEnabled();
        }

        void OkayButton_Clicked(object sender, EventArgs e)
        {
            EnableNotifications();
            Hide();
            AppShell.GotoMain();
        }
        #endregion

    }
}
