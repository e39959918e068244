/*
 * Shows a single popup while the device has no internet access and closes it when access returns
 * or OK is tapped. _activePopup holds the popup that was pushed, so repeated failed checks push at
 * most one. Hide clears it, so the next loss of access creates a new popup.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflinePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        static OfflinePopup _activePopup;

        public OfflinePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called once from App.OnStart: losing the connection shows the popup, getting it back
        /// closes it.
        /// </summary>
        public static void Init()
        {
            // The handler runs on the main thread, where popups are pushed and popped.
            Connectivity.ConnectivityChanged += (sender, e) =>
                Device.BeginInvokeOnMainThread(() =>
                {
                    // When access comes back the popup is closed; otherwise CheckInternet makes
                    // sure it is shown.
                    if (CheckInternet())
                        Hide();
                });
        }

        /// <summary>
        /// False, with this popup shown, while there is no internet access.
        /// </summary>
        public static bool CheckInternet()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                return true;

            // Only the first failed check while no popup is active pushes one.
            if (_activePopup == null)
            {
                _activePopup = new OfflinePopup();
                PopupNavigation.Instance.PushAsync(_activePopup);
            }
            return false;
        }

        static void Hide()
        {
            // Clearing the field before popping means a later check can push a fresh popup.
            var popup = _activePopup;
            _activePopup = null;
            // Pops only when this popup is the topmost one, so a popup shown above it is not
            // removed.
            if (popup != null && PopupNavigation.Instance.PopupStack.LastOrDefault() == popup)
                PopupNavigation.Instance.PopAsync();
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            Hide();
        }
    }
}
