using LearnAzure204.ViewModels;

namespace LearnAzure204.Views
{
    /// <summary>
    /// Backs PopupQuizEnd. A test is passed only when every answer is correct.
    /// </summary>
    public class PopupQuizEndViewModel : ViewModelBase
    {
        public int CorrectAnswers { get; set; }

        public int TotalQuestions { get; set; }

        public string Date { get; set; }

        public bool IsNotPassed => CorrectAnswers < TotalQuestions;

        public string Image => IsNotPassed ? "test_failed" : "test_passed";

        public string ResultString => IsNotPassed ? "Test not passed" : "Test passed";

        public string CorrectString => CorrectAnswers + " correct";

        public string IncorrectString => (TotalQuestions - CorrectAnswers) + " incorrect";
    }
}
