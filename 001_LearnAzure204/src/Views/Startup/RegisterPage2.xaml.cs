/*
 * Second registration step: binds to the view model it shares with RegisterPage1, checks on button
 * click that first and last name are not blank, then passes both to StorageUsers.FinishRegister
 * and opens ChooseExamPage only when that call returns true.
 */
using LearnAzure204.ViewModels;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage2 : ContentPage
    {
        /// <summary>
        /// Both pages read the same static instance, so values entered on RegisterPage1 are still
        /// present here.
        /// </summary>
        public static RegisterPageViewModel ViewModel => RegisterPage1.ViewModel;

        public RegisterPage2()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        bool ValidateInput()
        {
            StringBuilder ValidateError = new StringBuilder();

            if (string.IsNullOrWhiteSpace(ViewModel.FirstName)) ValidateError.AppendLine("First Name is a required field");
            if (string.IsNullOrWhiteSpace(ViewModel.LastName)) ValidateError.AppendLine("Last Name is a required field");

            // Each failed check appends one line, so an empty builder means every check passed and
            // no dialog is shown.
            if (ValidateError.Length == 0) return true;

            App.Error(ValidateError.ToString(), "Error", "OK");
            return false;
        }

        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            if (ValidateInput() == false) return; //invalid, do nothing

            await Task.Run(() => { });
            if (Models.StorageUsers.FinishRegister(ViewModel.FirstName, ViewModel.LastName))
                AppShell.Goto<ChooseExamPage>();
        }
    }
}
