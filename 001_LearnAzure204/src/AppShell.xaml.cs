/*
 * Static navigation helper that maps page types to absolute shell routes and moves between them.
 * The main page is created lazily on the first navigation call. On UWP a UWPMainPage replaces the
 * shell, so pages are pushed and popped modally; other platforms call Shell.GoToAsync with the
 * route. The static fields _currentPath and _backPath carry state between calls: Goto records the
 * previous route as the back target, Back uses it once, and GotoMain and GotoQuizzes reset the
 * current route to "//main". Failures are logged, not thrown, and Goto, Back and GotoMain are
 * async void, so callers cannot await them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LearnAzure204.Services;
using LearnAzure204.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Set only after the main page is assigned without an exception, so a failed creation is
        /// tried again on the next navigation call.
        /// </summary>
        private static bool _isShellCreated = false;
        /// <summary>
        /// Back only returns here when this is non-empty and not "//main"; otherwise Back calls
        /// GotoMain instead.
        /// </summary>
        private static string _backPath = null;
        private static string _currentPath = null;

        /// <summary>
        /// Goto&lt;T&gt; looks the page type up here; a type that is not listed throws
        /// KeyNotFoundException, which is logged, and no navigation happens.
        /// </summary>
        private static Dictionary<Type, string> _shellPaths = new Dictionary<Type, string>
        {
            { typeof(WelcomePage), "//welcome" },
            { typeof(Views.Startup.LoginPage), "//login" },
            { typeof(Views.Startup.RegisterPage1), "//register1" },
            { typeof(Views.Startup.RegisterPage2), "//register2" },
            { typeof(ChooseExamPage), "//chooseExam" },
            { typeof(CategoryPage), "//category" },
            { typeof(ReadReviewPage), "//readReview" },
            { typeof(QuizResultsSummary), "//quizSummary" },
            { typeof(StartTestPage), "//startTestPage" },
            { typeof(QuestionsPage), "//questions" },
            { typeof(LogsPage), "//logs" },
            { typeof(FeedbackPage), "//feedback" },
            { typeof(WebPage), "//web" },
        };

        public AppShell()
        {
            InitializeComponent();
        }

        [HandleExceptions]
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);
            // Notifications are hidden on every shell navigation, whatever the target.
            NotificationViewModel.Instance.IsNotificationsVisible = false;
        }

        [HandleExceptionsAlert]
        protected override bool OnBackButtonPressed()
        {
            // The page shown in the current section of the current shell item; any missing level
            // gives null, and then nothing handles the press.
            var currentPage = (Current?.CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage;
            if (currentPage is IBackButtonHandler w) w.Back();
            // Returning true always consumes the hardware back button, so the system never pops a
            // page itself; only pages implementing IBackButtonHandler react.
            return true;
        }

        private static void EnsureShellCreated()
        {
            if (_isShellCreated) return;

            try
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    Application.Current.MainPage = new UWPMainPage();
                }
                else
                {
                    Application.Current.MainPage = new AppShell();
                }

                _isShellCreated = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static async void Goto<T>(string backPath = null) where T : ContentPage, new()
        {
            try
            {
                EnsureShellCreated();

                // Example: while on "//login", Goto<RegisterPage1>() sets back to "//login" and
                // current to "//register1"; an explicit backPath overrides the recorded route.
                _backPath = backPath ?? _currentPath;
                _currentPath = _shellPaths[typeof(T)];

                if (Device.RuntimePlatform == "UWP")
                {
                    // On UWP a new instance is pushed modally each time, and the route is only
                    // recorded for Back.
                    var page = new T();
                    await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    await Shell.Current.GoToAsync(_currentPath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static async void Back()
        {
            try
            {
                if (!string.IsNullOrEmpty(_backPath) && _backPath != "//main")
                {
                    if (Device.RuntimePlatform == "UWP")
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await Shell.Current.GoToAsync(_backPath);
                    }

                    // The page returned to becomes the current one; the back path is cleared after
                    // one use, so a second Back in a row falls through to GotoMain.
                    _currentPath = _backPath;
                    _backPath = "";
                }
                else
                {
                    GotoMain();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static async void GotoMain()
        {
            try
            {
                // _backPath is left unchanged here, so a later Back can still use a back target
                // recorded earlier.
                _currentPath = "//main";

                if (Device.RuntimePlatform == "UWP")
                {
                    // ensur all popped
                    while (Application.Current?.MainPage?.Navigation?.ModalStack?.Count > 0)
                    {
                        // The loop pops until the modal stack is empty; if any link in the chain
                        // is null, the count is null, the comparison is false and the loop ends.
                        await Application.Current?.MainPage?.Navigation?.PopModalAsync();
                    }

                    // A fresh UWPMainPage replaces the old one, so tab selection starts over.
                    Application.Current.MainPage = new UWPMainPage();
                }
                else
                {
                    EnsureShellCreated();
                    await Shell.Current.GoToAsync("//main", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the other helpers this returns a Task that can be awaited, leaves both path
        /// fields unchanged and navigates without animation.
        /// </summary>
        public static async Task GotoToHome()
        {
            try
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    Application.Current.MainPage = new UWPMainPage();
                }
                else
                {
                    EnsureShellCreated();
                    await Shell.Current.GoToAsync("//main/library/root", false);
                }
            }
            catch (Exception exx)
            {
                Logger.Error(exx);
            }
        }

        public static void GotoQuizzes()
        {
            try
            {
                _currentPath = "//main";

                if (Device.RuntimePlatform == "UWP")
                {
                    var mainPage = new UWPMainPage();
                    Application.Current.MainPage = mainPage;
                    // The child at index 1 of the new main page is selected.
                    mainPage.CurrentPage = mainPage.Children[1];
                }
                else
                {
                    EnsureShellCreated();
                    // GoToAsync is not awaited, so a failure inside the navigation task is not
                    // caught by this try block.
                    Shell.Current.GoToAsync("//main/tab/quizzes", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
