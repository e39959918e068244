/*
 * Shows a single URL under a title. Show stores both in static fields before navigating, so a page
 * built by that navigation reads them in its constructor, and a page that already exists is
 * refilled through _instance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        static string _url;
        static string _titleText;
        static WebPage _instance;

        public WebPage()
        {
            InitializeComponent();
            // Records the most recently built page, which later Show calls refill.
            _instance = this;
            ShowCurrent();
        }

        /// <summary>
        /// The page is kept once built, so a later call fills the existing one.
        /// </summary>
        public static void Show(string url, string title)
        {
            _url = url;
            _titleText = title;
            _instance?.ShowCurrent();
            AppShell.Goto<WebPage>();
        }

        void ShowCurrent()
        {
            _title.Text = _titleText;
            _webView.Source = _url;
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Back();
        }
    }
}
