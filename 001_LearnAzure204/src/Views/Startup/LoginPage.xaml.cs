/*
 * Runs a sign-in screen. When the page appears, it fills the email and password boxes from stored
 * credentials, or else from the text typed before the page last disappeared. A login tap validates
 * the input and calls the auth API, passing the page itself as the IUIBridge. If a user comes back
 * and the stored settings pass the subscription check, it shows a popup and then moves to the main
 * shell. The IUIBridge methods disable or re-enable the page and show or hide the loading popup on
 * the main thread.
 */
using System;
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Models;
using LearnAzure204.Services;
using MethodBoundaryAspect.Fody.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IUIBridge
    {
        /// <summary>
        /// Points to the most recently constructed page, because each constructor call overwrites
        /// it.
        /// </summary>
        public static LoginPage Instance;
        /// <summary>
        /// These two fields are static, so text typed before the page disappeared carries over to
        /// later appearances and to new instances; AutofillLogin uses it only when storage holds
        /// nothing.
        /// </summary>
        static string _lastEmail;
        static string _lastPassword;

        public LoginPage ()
		{
			InitializeComponent ();
			Instance = this;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AutofillLogin();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _lastEmail = _email.Text;
            _lastPassword = _password.Text;
        }

        /// <summary>
        /// Checks run in order (empty email, missing '@', empty password) and only the first
        /// failure is shown. For example, "user" with any password fails on the '@' check.
        /// DisplayAlert is not awaited, so false is returned at once.
        /// </summary>
        bool ValidateInput()
        {
            var email = _email.Text;
            var password = _password.Text;

            if (string.IsNullOrWhiteSpace(email))
            {
                DisplayAlert("Error", "Email is empty", "OK");
                return false;
            }

            if (!email.Contains("@"))
            {
                DisplayAlert("Error", "Email has incorrect format", "OK");
                return false;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                DisplayAlert("Error", "Password is empty", "OK");
                return false;
            }

            return true;
        }

        public async void LoginButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ValidateInput())
                    return;

                // The email is trimmed, but the password is sent exactly as typed.
                var response = await Api.Instance.Auth(_email.Text.Trim(), _password.Text, this);
                // A null response, data or user ends the method silently, with no alert and no
                // navigation.
                if (response?.data?.user != null)
                {
                    if (!Models.StorageUsers.SaveSettingsAndCheckSubscription(response.data?.user.ToRegisteredUser()))
                        return;

                    // On iOS, when CheckNotifications returns false, the notifications popup
                    // replaces the loading popup; whichever is shown is awaited before navigating.
                    if (Device.RuntimePlatform == Device.iOS && !PlatformDelegates.CheckNotifications())
                        await EnableNotificationsPopup.Show();
                    else
                        await LoadingContentPopup.Show("Loading...");

                    AppShell.GotoMain();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                App.Error(ex.Message, "Error", "OK");
            }
        }
        
        void OnForgotPasswordTap(object sender, EventArgs e)
        {
            WebPage.Show("https://www.sample-portal.example/lost-password/", "Forgot Password?");
        }

        void RegisterButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<RegisterPage1>();
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Goto<WelcomePage>();
        }

        async void IUIBridge.BlockContent()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // Disabled before the popup is awaited, so an unblock that runs meanwhile has
                    // the last word.
                    IsBusy = true;
                    IsEnabled = false;

                    await LoadingContentPopup.Show("Loading...");
                }
                catch (Exception ex)
                {
                    AsyncErrorHandler.HandleException(ex);
                    throw;
                }
            });
        }

        void IUIBridge.UnblockContent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingContentPopup.Hide();
                // Reverses what BlockContent set, after the popup is hidden.
                IsBusy = false;
                IsEnabled = true;
            });
        }

        [HandleExceptions]
        public void AutofillLogin()
        {
            // Returns early if the named controls are not set yet, which avoids dereferencing
            // null.
            if(_email == null || _password == null)
                return;
            
            var email = StorageUsers.CurrentEmail;
            var password = StorageUsers.CurrentPassword;

            // Stored values take priority; each field falls back on its own, to the last typed
            // text or else to an empty string.
            if (string.IsNullOrWhiteSpace(email))
                email = _lastEmail ?? "";

            if (string.IsNullOrWhiteSpace(password))
                password = _lastPassword ?? "";

            _email.Text = email;
            _password.Text = password;
        }
    }
}
