/*
 * Bindable fields of the registration form: email, password and its confirmation, first name and
 * last name. Each setter notifies only on a real change.
 */
using LearnAzure204.ViewModels;

namespace LearnAzure204.Views.Startup
{
    /// <summary>
    /// Holds what the two registration steps collect; RegisterPage1 and RegisterPage2 share one
    /// instance.
    /// </summary>
    public class RegisterPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Every field starts null until the form's bindings write to it.
        /// </summary>
        private string _email;
        private string _password;
        private string _confirmPassword;
        private string _firstName;
        private string _lastName;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }
    }
}
