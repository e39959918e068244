/*
 * Runs the first registration step. The page binds to a shared view model, checks the entered
 * email and passwords, and passes them to StorageUsers.Register. If registration succeeds, it
 * moves to RegisterPage2. The Back button returns to WelcomePage.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using LearnAzure204.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views.Startup
{
    public partial class RegisterPage1 : ContentPage
    {
        /// <summary>
        /// Because this is static, every instance of the page binds to the same view model, so
        /// entered values remain when the page is created again.
        /// </summary>
        public static RegisterPageViewModel ViewModel { get; } = new RegisterPageViewModel();

        public RegisterPage1()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Collects every failed rule into one message instead of stopping at the first. For
        /// example, an empty email and mismatched passwords give two lines in a single App.Error
        /// call, and the method returns false.
        /// </summary>
        private Boolean ValidateInput()
        {
            StringBuilder msg = new StringBuilder();

            if (String.IsNullOrWhiteSpace(ViewModel.Email))
            {
                msg.AppendLine("Email is a required field");
            }
            else
            {
                if (!ViewModel.Email.Contains("@"))
                {
                    msg.AppendLine("Email has incorrect format");
                }
            }

            if (String.IsNullOrWhiteSpace(ViewModel.Password))
            {
                msg.AppendLine("Password is a required field");
            }
            else
            {
                // The confirmation is compared only when the password is not blank.
                if (ViewModel.Password != ViewModel.ConfirmPassword)
                {
                    msg.AppendLine("Password does not match Confirm Password");
                }
            }

            if (msg.Length > 0)
            {
                App.Error(msg.ToString(), "Error", "OK");
                return false;
            }
            return true;
        }

        /// <summary> 
        /// Called when Continue button is clicked. 
        /// </summary>
        private async void RegisterButton_Clicked(System.Object sender, EventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }

            await Task.Run(() =>
            {
            });
            // When Register returns false, the page stays open and does not navigate.
            if (!StorageUsers.Register(ViewModel.Email, ViewModel.Password))
            {
                return;
            }
            AppShell.Goto<RegisterPage2>();
        }

        /// <summary> 
        /// Called when Back button is clicked. 
        /// </summary> 
        private void BackButton_Clicked(System.Object sender, EventArgs e)
        {
            AppShell.Goto<WelcomePage>();
        }
    }
}
