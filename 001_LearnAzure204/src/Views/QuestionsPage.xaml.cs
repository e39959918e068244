using System;
using System.Threading.Tasks;
using LearnAzure204.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsPage : ContentPage
    {
        /// <summary>
        /// Static, so InitPage can start the test before the page exists.
        /// </summary>
        public static QuestionsPageViewModel ViewModel { get; } = new QuestionsPageViewModel();

        public QuestionsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Builds a new test for the category and shows its first question.
        /// </summary>
        public static Task<bool> InitPage(Category category)
        {
            ViewModel.Category = category;
            ViewModel.Test = LearnStorage.CreateTest(category);
            ViewModel.Start();
            return Task.FromResult(true);
        }

        async void Documentation_Tapped(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(ViewModel.ArticleUrl);
        }

        void Answer_Tapped(object sender, EventArgs e)
        {
            ViewModel.OnAnswerSelected((sender as BindableObject).BindingContext as QuestionsPageViewModel.QuizAnswer);
        }

        void Previous_Clicked(object sender, EventArgs e)
        {
            ViewModel.Previous();
        }

        void Next_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.HasUserAnswer)
                return;

            if (!ViewModel.IsLastQuestion)
            {
                ViewModel.Next();
                return;
            }

            Finish();
        }

        /// <summary>
        /// Every answer right is a pass: it is saved and the category is marked before the result
        /// popup opens.
        /// </summary>
        static void Finish()
        {
            var test = ViewModel.Test;
            var category = ViewModel.Category;
            int correct = test.CorrectAnswers;

            if (correct == test.TotalQuestions)
            {
                LearnStorage.SaveTestPassed(category);
                category.IsTestPassed = true;
                TestsMainView.OnTestComplete(category);
            }

            PopupQuizEnd.Show(correct, test);
        }
    }
}
