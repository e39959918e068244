/*
 * Checks the quiz flow. QuestionsPage.InitPage builds a TestModel for a Category, its view model
 * steps between questions and remembers chosen answers, and QuizResultsSummaryViewModel scores the
 * finished test. Page code runs inside RuleSupport.OnMain, which returns the lambda's result to
 * the test. The Question and Article helpers build articles with differing numbers of questions
 * and answers.
 */
using System.Linq;
using LearnAzure204.Models;
using LearnAzure204.Views;
using Xunit;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// The quiz: the test built for a category, the question page's navigation and the result.
    /// </summary>
    [Collection("Rules")]
    public class QuizRuleTests
    {
        /// <summary>
        /// Answer 3 is null below three answers, and answer 4 is empty below four. Both forms of
        /// absence are therefore exercised.
        /// </summary>
        static Question Question(string text, int answers, string correct) => new Question
        {
            QuestionText = text,
            Answer1 = text + " a",
            Answer2 = text + " b",
            Answer3 = answers >= 3 ? text + " c" : null,
            Answer4 = answers >= 4 ? text + " d" : "",
            CorrectAnswer = correct,
        };

        static Article Article(string name, params Question[] questions) => new Article
        {
            Title = name,
            DocumentationTitle = name + " docs",
            URL = "https://learn.microsoft.com/" + name,
            Questions = questions.ToList(),
        };

        [Fact]
        public void CreateTest_AsksOneQuestionPerArticle_WithAnswers3And4OnlyWhenPresent()
        {
            // Article one has two questions, so either may be asked. Two offers two answers and
            // three offers three.
            var category = new Category
            {
                Id = 901,
                Title = "Rules",
                Articles =
                {
                    Article("one", Question("one-x", 4, "4"), Question("one-y", 4, "4")),
                    Article("two", Question("two-x", 2, "1")),
                    Article("three", Question("three-x", 3, "3")),
                },
            };

            var test = RuleSupport.OnMain(() =>
            {
                QuestionsPage.InitPage(category);
                return QuestionsPage.ViewModel.Test;
            });

            // Questions are numbered from 1 in article order, and CorrectAnswer is the answer text
            // parsed to a number.
            Assert.Equal(new[] { 1, 2, 3 }, test.Questions.Select(q => q.Number));
            Assert.Contains(test.Questions[0].Question, new[] { "one-x", "one-y" });
            Assert.Equal(4, test.Questions[0].Answers.Count);
            Assert.Equal(new[] { "two-x a", "two-x b" }, test.Questions[1].Answers);
            Assert.Equal(new[] { "three-x a", "three-x b", "three-x c" }, test.Questions[2].Answers);
            Assert.Equal(new[] { 4, 1, 3 }, test.Questions.Select(q => q.CorrectAnswer));
            // Each question carries its article's documentation title and URL.
            Assert.Equal(("three docs", "https://learn.microsoft.com/three"), (test.Questions[2].DocumentationTitle, test.Questions[2].ArticleUrl));
        }

        [Fact]
        public void QuestionsPage_NextAndPreviousStopAtTheEnds_AndRestoreTheChosenAnswer()
        {
            var category = new Category
            {
                Id = 902,
                Title = "Rules",
                Articles = { Article("a", Question("qa", 3, "1")), Article("b", Question("qb", 3, "1")), Article("c", Question("qc", 3, "1")) },
            };

            RuleSupport.OnMain(() =>
            {
                QuestionsPage.InitPage(category);
                var vm = QuestionsPage.ViewModel;
                // Answer Numbers start at 1, so list index 1 is answer 2.
                int[] Selected() => vm.CurrentQuestionAnswers.Where(a => a.IsSelected).Select(a => a.Number).ToArray();

                // Previous on the first question fails and leaves the position unchanged.
                Assert.False(vm.Previous());
                Assert.Equal(1, vm.CurrentQuestionNumber);
                vm.OnAnswerSelected(vm.CurrentQuestionAnswers[1]);
                Assert.True(vm.Next());
                Assert.Equal(("qb", 2), (vm.Question, vm.CurrentQuestionNumber));
                // A question not yet answered shows nothing selected.
                Assert.Empty(Selected());
                vm.OnAnswerSelected(vm.CurrentQuestionAnswers[2]);
                Assert.True(vm.Next());
                vm.OnAnswerSelected(vm.CurrentQuestionAnswers[0]);

                // Next on the last question fails and stays on question 3.
                Assert.False(vm.Next());
                Assert.Equal(3, vm.CurrentQuestionNumber);
                Assert.True(vm.Previous());
                Assert.Equal("qb", vm.Question);
                // Going back restores each question's chosen answer: 3 for qb and 2 for qa.
                Assert.Equal(new[] { 3 }, Selected());
                Assert.True(vm.Previous());
                Assert.Equal("qa", vm.Question);
                Assert.Equal(new[] { 2 }, Selected());
                return 0;
            });
        }

        /// <summary>
        /// Passing needs every answer right. The percent is truncated, so 2 of 3 gives 66, not 67.
        /// </summary>
        [Theory]
        [InlineData(3, 3, true, 100)]
        [InlineData(2, 3, false, 66)]
        public void QuizResultsSummary_PassesOnlyOnAFullScore_AndTruncatesThePercent(int correct, int total, bool passed, int percent)
        {
            var test = new TestModel
            {
                Questions = Enumerable.Range(1, total)
                    .Select(n => new TestQuestion { Number = n, CorrectAnswer = 2, UserAnswer = n <= correct ? 2 : 1 })
                    .ToList(),
            };
            var summary = new QuizResultsSummaryViewModel { Test = test };
            summary.BuildSummary(test);

            Assert.Equal((passed, percent), (summary.IsQuizPassed, summary.CorrectPercents));
            Assert.Equal(correct, summary.QuizAnswers.Count(a => a.IsCorrect));
        }
    }
}
