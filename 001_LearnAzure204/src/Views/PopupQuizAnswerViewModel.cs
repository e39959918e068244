/*
 * Builds the data for a popup that shows one answered quiz question. The constructor copies the
 * question from an AnswerResult and numbers its answers from 1. It then marks either the correct
 * choice with a green check or the user's wrong choice with a red cross. The display strings are
 * computed from Question, so its setter raises change notifications for them too. Any failure is
 * logged and keeps whatever was already assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LearnAzure204.Models;
using LearnAzure204.Services;
using LearnAzure204.ViewModels;
using Xamarin.Forms;

namespace LearnAzure204.Views
{
    public class PopupQuizAnswerViewModel : ViewModelBase
    {
        TestQuestion _Question = new TestQuestion();
        public TestQuestion Question
        {
            get { return _Question; }
            set
            {
                if (Equals(_Question, value))
                    return;
                _Question = value;
                // The derived properties below hold no state of their own, so each must be
                // notified here for bindings to refresh.
                OnPropertyChanged(nameof(QuestionNumberText));
                OnPropertyChanged(nameof(DocumentationTitle));
                OnPropertyChanged(nameof(ArticleUrl));
                OnPropertyChanged(nameof(QuestionText));
                OnPropertyChanged(nameof(Question));
            }
        }

        public string QuestionNumberText => $"Question {Question.Number} / 12";
        public string DocumentationTitle => Question.DocumentationTitle;
        public string ArticleUrl => Question.ArticleUrl;
        public string QuestionText => Question.Question;

        List<QuestionsPageViewModel.QuizAnswer> _Answers = new List<QuestionsPageViewModel.QuizAnswer>();
        public List<QuestionsPageViewModel.QuizAnswer> Answers
        {
            get { return _Answers; }
            set
            {
                if (Equals(_Answers, value))
                    return;
                _Answers = value;
                OnPropertyChanged(nameof(Answers));
            }
        }

        [HandleExceptionsAlert]
        public PopupQuizAnswerViewModel(QuizResultsSummaryViewModel.AnswerResult answerResult)
        {
            try
            {
                Question = answerResult.Question;
                int number = 0;

                // The counter is captured and incremented inside the projection, and ToList runs
                // it once in order, so the answers are numbered 1, 2, 3 and so on.
                Answers = answerResult.Question.Answers.Select(a => new QuestionsPageViewModel.QuizAnswer()
                {
                    Answer = a,
                    Number = ++number
                }).ToList();


                // Answer numbers are 1-based, hence the -1 index. If the user chose 3 and 3 is
                // correct, Answers[2] gets a green check. If the user chose 2 and 3 is correct,
                // only Answers[1] is marked red. A null user answer marks nothing.
                if (Question.UserAnswer == Question.CorrectAnswer)
                {
                    Answers[Question.CorrectAnswer - 1].AnswerCorrectImage = "check_green";
                }
                else if (Question.UserAnswer != null && Question.UserAnswer != null)
                {
                    Answers[(int)Question.UserAnswer - 1].AnswerCorrectImage = "cross_red";
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Unable to create popup with quiz answers. {e.Message}");
            }
        }

    }
}
