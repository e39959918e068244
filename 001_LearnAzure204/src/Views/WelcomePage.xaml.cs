/*
 * Start screen with two routes: the login button opens LoginPage, and Get Started opens
 * RegisterPage1, the first registration step.
 */
using System;
using LearnAzure204.Views.Startup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();
        }

        void LoginButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<LoginPage>();
        }

        void GetStartedButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<RegisterPage1>();
        }
    }
}
