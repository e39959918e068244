/*
 * Lets the user type and send feedback. The editor is cleared each time the page appears. Sending
 * stops on blank text or a failed internet check; otherwise the page returns to the main view,
 * sends the text through AC and shows a thank-you alert. Any exception is logged and its message
 * shown.
 */
using System;
using LearnAzure204.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        public FeedbackPage()
        {
            InitializeComponent();

            Appearing += FeedbackPage_Appearing;
            // The header gets a 40-unit top margin only when Utils.IsIPhoneXorLater() returns
            // false.
            if (!Utils.IsIPhoneXorLater())
                _header.Margin = new Thickness(0, 40, 0, 0);
        }

        void FeedbackPage_Appearing(object sender, EventArgs e)
        {
            _editor.Text = "";
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain();
        }

        void SendFeedback_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_editor.Text))
                    return;

                if (!OfflinePopup.CheckInternet())
                    return;

                AppShell.GotoMain();
                AC.SendFeedaback(_editor.Text);
                App.Alert("Report sent", "Thank you", "OK");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                App.Error(ex.Message);
            }
        }
    }
}
