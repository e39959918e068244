/*
 * Shows the app's log text, reloaded whenever the page appears, with buttons to copy it to the
 * clipboard and to return to the main page.
 */
using System;
using LearnAzure204.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        public LogsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloaded on every appearing, so entries written since the last visit are shown.
            _logs.Text = Logger.GetLogs(20000);
        }

        async void CopyButton_Clicked(object sender, EventArgs e)
        {
            await SharedRoutines.CopyToClipboard(_logs.Text);
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain();
        }
    }
}
