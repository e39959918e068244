using System;
using System.Threading.Tasks;
using LearnAzure204.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestsRootPage : ContentPage
    {
        /// <summary>
        /// Static, so LearnFavoritesView can reach its view model before or after this page exists.
        /// </summary>
        public static TestsRootPageViewModel ViewModel { get; } = new TestsRootPageViewModel();

        bool _isContentLoaded;

        public TestsRootPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_isContentLoaded)
            {
                _isContentLoaded = true;
                LearnStorage.Load();
                TestsMainView.InitView();
                LearnFavoritesView.InitView();
                NotificationsView.ViewModel.ReloadNotifications();

                Task.Run(() =>
                {
                    StorageNotifications.Instance.SyncWithBackend();
                    StorageNotifications.Instance.CleanupOldNotifications();
                });
            }

            // Hidden on every appearing: the login shows the loading popup again before it
            // returns to this page, which is kept once built.
            LoadingContentPopup.Hide();
        }

        void TestsButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsFavoritesVisible = false;
        }

        void FavoritesButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsFavoritesVisible = true;
        }
    }
}
