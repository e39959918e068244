/*
 * Shows a popup with the result of a finished quiz. The static Show builds one instance holding
 * the test and a view model with the score, total and current date, binds it and pushes it onto
 * the popup stack. Each button handler first closes, which clears the static reference and pops
 * every open popup, and then navigates to main, to the answer review, or back to the start page
 * for the same category. The back button acts like OK.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Rg.Plugins.Popup.Services;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupQuizEnd : Rg.Plugins.Popup.Pages.PopupPage, IBackButtonHandler
    {
        /// <summary>
        /// Points to the popup last built by Show; Close resets it to null.
        /// </summary>
        public static PopupQuizEnd _activePopup;
        Models.TestModel _test;
        PopupQuizEndViewModel _viewModel;
        public PopupQuizEnd()
        {
            InitializeComponent();
        }

        public static void Show(int correstAnswers, Models.TestModel test)
        {
            _activePopup = new PopupQuizEnd
            {
                _test = test,
                _viewModel = new PopupQuizEndViewModel
                {
                    CorrectAnswers = correstAnswers,
                    TotalQuestions = test.TotalQuestions,
                    Date = Utils.GetReadbleDate(DateTime.Now),
                },
            };
            _activePopup.BindingContext = _activePopup._viewModel;
            _activePopup._viewModel.RaiseAllProperties();
            // PushAsync is not awaited, so Show returns before the popup appears.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_activePopup, true);
        }

        async Task Close()
        {
            _activePopup = null;
            // PopAllAsync removes every popup on the stack, not only this one, and is skipped when
            // the stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        void IBackButtonHandler.Back()
        {
            OkButton_Tapped(null, null);
        }

        async void OkButton_Tapped(object sender, EventArgs e)
        {
            await Close();
            AppShell.GotoMain();
        }

        async void ViewAnswers_Tapped(object sender, EventArgs e)
        {
            await Close();
            // Navigation happens only if InitPage returns true; otherwise the popup is already
            // closed and the current page stays.
            if (QuizResultsSummary.InitPage(_test, false, false))
            {
                AppShell.Goto<QuizResultsSummary>("//main");
            }
        }

        async void RetakeQuiz_Clicked(object sender, EventArgs e)
        {
            await Close();
            // The same test's Cateogry is passed to StartTestPage before navigating, so the retake
            // uses that category.
            StartTestPage.InitPage(_test.Cateogry);
            AppShell.Goto<StartTestPage>("//main");
        }

        [HandleExceptionsAlert]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void SendCertificate_Tapped(object sender, EventArgs e)
        {
            // QuizResultsSummary.SendCertificate is handed to App.Ask as the callback for this
            // question.
            App.Ask("Do you want to receive certificate to your email?", QuizResultsSummary.SendCertificate);
        }
    }
}
