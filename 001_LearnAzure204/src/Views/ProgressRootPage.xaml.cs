/*
 * The progress tab. Each time it appears it counts passed tests across LearnStorage.Categories and
 * binds those categories to the layout. Taps open a category page, feedback or logs, and Log Out
 * clears the user and library stores before going to the welcome page.
 */
using System;
using System.Linq;
using LearnAzure204.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressRootPage : ContentPage
    {
        public ProgressRootPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read again on each appearing, since a test may have been passed meanwhile.
            var categories = LearnStorage.Categories;
            // With 3 of 10 categories passed this shows "3 of 10 tests passed".
            _passedText.Text = $"{categories.Count(c => c.IsTestPassed)} of {categories.Count} tests passed";
            BindableLayout.SetItemsSource(_categories, categories);

            // A log-in after Log Out returns to this tab under the login's loading popup.
            LoadingContentPopup.Hide();
        }

        void Category_Tapped(object sender, EventArgs e)
        {
            // InitPage has to run before navigating, so that the page shows the tapped category.
            CategoryPage.InitPage((sender as BindableObject).BindingContext as Category);
            AppShell.Goto<CategoryPage>();
        }

        void ReportMistake_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<FeedbackPage>();
        }

        void Logs_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<LogsPage>();
        }

        void Logout_Clicked(object sender, EventArgs e)
        {
            // Both stores are logged out before navigating, so the welcome page starts without a
            // user.
            StorageUsers.Logout();
            StorageLibrary.Logout();
            AppShell.Goto<WelcomePage>();
        }
    }
}
