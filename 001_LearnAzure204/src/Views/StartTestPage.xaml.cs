/*
 * Shows the screen before a category's test, where the quiz starts only once the user confirms
 * reading. InitPage fills a static view model that every page instance binds to, and the quiz
 * button then prepares and opens QuestionsPage.
 */
using LearnAzure204.Models;
using LearnAzure204.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartTestPage : ContentPage, IBackButtonHandler {
        /// <summary>
        /// Being static lets InitPage set its values before any page instance exists.
        /// </summary>
        public static StartTestViewModel ViewModel { get; set; } = new StartTestViewModel();
        public StartTestPage() {
            InitializeComponent();
            BindingContext = ViewModel;

            On<iOS>().SetUseSafeArea(true);
        }

        public static bool InitPage(Category category) {
            category.Parent = LearnStorage.GetSection(category);

            ViewModel.Title = category.TitleAndNumber;
            ViewModel.TotalQuestionsLine = string.Format("This test contains {0} questions", category.Total);
            ViewModel.CategoryModel = category;
            // Reset so each newly prepared test needs a fresh confirmation.
            ViewModel.IsReadConfirmed = false;
            var first_name = StorageUsers.Me.first_name;
            var last_name = StorageUsers.Me.last_name;

            return true;
        }

        void BackButton_Clicked(System.Object sender, System.EventArgs e) {
            AppShell.Back();
        }

        void ConfirmRead_Tapped(System.Object sender, System.EventArgs e) {
            // Each tap flips the flag, so a second tap withdraws the confirmation.
            ViewModel.IsReadConfirmed = !ViewModel.IsReadConfirmed;
        }

        async void TakeQuiz_Clicked(System.Object sender, System.EventArgs e) {
            if (!ViewModel.IsReadConfirmed) {
                return;
            }

            try {
                // Navigation happens only when InitPage returns true, otherwise this page stays
                // open.
                if (await LearnAzure204.Views.QuestionsPage.InitPage(ViewModel.CategoryModel)) {
                    AppShell.Goto<QuestionsPage>("//main");
                }
            } catch (Exception exception) {
                // On failure the loading popup is hidden, the error shown and the page stays open.
                LoadingContentPopup.Hide();
                Logger.Error(exception);
                App.Error(exception.Message);
            }
        }

        void IBackButtonHandler.Back() {
            // The hardware back action runs the same handler as the on-screen button.
            BackButton_Clicked(null, null);
        }
    }
}
