/*
 * Header view that hides notifications when tapped by setting the visibility flag on the shared
 * NotificationViewModel instance to false.
 */
using System;
using LearnAzure204.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LearnAzure204.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootHeader : ContentView
    {
        public RootHeader()
        {
            // Builds the XAML-defined layout, which must happen before any element it declares is
            // used.
            InitializeComponent();
        }

        private void Header_Tapped(object sender, EventArgs e)
        {
            NotificationViewModel.Instance.IsNotificationsVisible = false;
        }
    }
}
