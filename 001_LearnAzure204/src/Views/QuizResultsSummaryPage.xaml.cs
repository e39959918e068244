/*
 * Turns a finished quiz's TestModel into the values shown on a results summary page: pass state,
 * score, percentage, date and one row per question. Score and date properties are all computed
 * from Test on each read, so Test must be assigned before any binding reads them, and its setter
 * raises change notifications for every derived property. BuildSummary separately fills
 * QuizAnswers from the quiz's questions and re-raises the score notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LearnAzure204.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LearnAzure204.Services;


namespace LearnAzure204.Views
{
    public class QuizResultsSummaryViewModel : ViewModelBase
    {


        public ImageSource PassedHeaderImage
        {
            get
            {
                return IsQuizPassed ? "passed" : "";
            }
        }
        Models.TestModel test;
        public Models.TestModel Test
        {
            get
            {
                return test;
            }
            set
            {
                // Skipping equal assignments avoids a burst of redundant change notifications.
                if (Equals(test, value))
                    return;
                test = value;
                OnPropertyChanged("CorrectAnswers");
                OnPropertyChanged("IsQuizPassed");
                OnPropertyChanged("PassedHeaderImage");
                OnPropertyChanged("PassedFirstSentence");
                OnPropertyChanged("CorrectPercents");
                OnPropertyChanged("CorrectPercentsString");
                OnPropertyChanged("TotalQuestions");
                OnPropertyChanged("DateString");
                OnPropertyChanged("Test");
            }
        }
        public int CorrectAnswers
        {
            get
            {
                return Test.CorrectAnswers;
            }
        }
        public int TotalQuestions => Test.TotalQuestions;

        /// <summary>
        /// Passing requires every answer to be correct, so 9 of 10 counts as a failure.
        /// </summary>
        public bool IsQuizPassed => CorrectAnswers == TotalQuestions;

        public string PassedFirstSentence
        {
            get
            {
                return IsQuizPassed ? "You passed this test and scored " : "You failed this test and scored ";
            }
        }

        public int CorrectPercents
        {
            get
            {

               // Float division keeps the fraction before the int cast truncates it: 2 of 3 gives
               // 66.67, which becomes 66.
               return (int) ((float)CorrectAnswers / (float)TotalQuestions * 100f);
            }
        }

        public string CorrectPercentsString => $"({CorrectPercents}%)";

        public string DateString
        {
            get
            {
                var lastPassDate = Test.LastPassDate;
                // Falls back to the current time when the test has no recorded pass date.
                return Utils.GetReadbleDate(lastPassDate ?? DateTime.Now);
            }
        }

        public List<AnswerResult> QuizAnswers
        {
            get
            {
                return quizAnswers;
            }
            set
            {
                if (Equals(quizAnswers, value))
                    return;
                quizAnswers = value;
                OnPropertyChanged("QuizAnswers");
            }
        }

        public void BuildSummary(Models.TestModel quiz)
        {

            // Each row's correctness comes from comparing the question's user answer to its
            // correct answer with ==. ToList builds a new list, so the QuizAnswers setter sees a
            // different reference and raises its notification.
            QuizAnswers = quiz.Questions.Select(q =>
            new AnswerResult
            {
                Question = q,
                IsCorrect = q.UserAnswer == q.CorrectAnswer,
                QuestionNumberText = $"Question {q.Number}"
            }).ToList();
            // Refreshes the score bindings after a rebuild. DateString is not refreshed here.
            OnPropertyChanged("IsQuizPassed");
            OnPropertyChanged("PassedHeaderImage");
            OnPropertyChanged("PassedFirstSentence");
            OnPropertyChanged("CorrectPercents");
            OnPropertyChanged("CorrectPercentsString");
            OnPropertyChanged("TotalQuestions");
            OnPropertyChanged("CorrectAnswers");
        }

        public class AnswerResult 
        {
            public bool IsCorrect { get; set; }
            public ImageSource PassedIcon
            {
                get
                {
                    return IsCorrect ? "check_green" : "cross_red";
                }
            }
            /// <summary>
            /// With no Question the null-conditional yields null, which is not equal to 1, so the
            /// flag is false.
            /// </summary>
            public bool IsFirstQuestion => Question?.Number == 1;
            public Models.TestQuestion Question { get; set; }

            public string QuestionNumberText { get; set; } = "";
        }
        /// <summary>
        /// Starts as an empty list so that QuizAnswers reads as empty rather than null before
        /// BuildSummary runs.
        /// </summary>
        List<AnswerResult> quizAnswers = new List<AnswerResult>();


    }

}
