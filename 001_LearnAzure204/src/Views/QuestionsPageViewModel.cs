using System.Collections.Generic;
using System.Linq;
using System;
using LearnAzure204.Models;
using Xamarin.Forms;
using LearnAzure204.ViewModels;
using Microsoft.AppCenter.Analytics;
using LearnAzure204.Services;

namespace LearnAzure204.Views
{
    public class QuestionsPageViewModel : ViewModelBase
    {
        #region == Properties ==

        // Stores Category Object
        private Category category = new Category();
        public Category Category
        {
            get => category;            // Get the value of this property
            set                         // Set the value of this property
            {
                // Nothing is raised when the same instance is assigned again. CategoryTitle is
                // raised as well, because it is read from Category.
                if (object.Equals(category, value)) { return; }

                category = value;

                // Notify that the Category title also needs updating
                OnPropertyChanged(nameof(CategoryTitle));
                OnPropertyChanged(nameof(Category));
            }
        }

        // Stores Test object
        private TestModel test = new TestModel();
        public TestModel Test
        {
            get => test;                // Get the value of this property
            set                         // Set the value of this property
            {
                // Progress, the percentage, the "n / total" text and IsLastQuestion all read
                // Test.TotalQuestions, so they are raised along with Test.
                if (object.Equals(test, value)) { return; }

                test = value;

                // Notify that the Test object has changed
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(PercentsCompletedText));
                OnPropertyChanged(nameof(QuestionNumberText));
                OnPropertyChanged(nameof(IsLastQuestion));
                OnPropertyChanged(nameof(Test));
            }
        }

        // Stores the current question to be displayed from Test Model
        private TestQuestion currentQuestion = new TestQuestion();
        public TestQuestion CurrentQuestion
        {
            get => currentQuestion;     // Get the value of this property
            set                         // Set the value of this property
            {
                // These dependents are all read from CurrentQuestion, so the bindings refresh
                // whenever the question object is swapped.
                if (object.Equals(currentQuestion, value)) { return; }
                currentQuestion = value;
                // Notify that the current question has changed
                OnPropertyChanged(nameof(HasUserAnswer));
                OnPropertyChanged(nameof(NextButtonOpacity));
                OnPropertyChanged(nameof(Question));
                OnPropertyChanged(nameof(DocumentationTitle));
                OnPropertyChanged(nameof(ArticleUrl));
                OnPropertyChanged(nameof(CurrentQuestion));
            }
        }

        // The current Question Number (1 based) index
        int currentQuestionNumber = 0;
        public int CurrentQuestionNumber
        {
            get => currentQuestionNumber;   // Get the value of this property
            set                             // Set the value of this property
            {
                // Every text and flag that depends on the position is raised here, so navigation
                // only needs to change this number.
                if (currentQuestionNumber == value) { return; }
                currentQuestionNumber = value;
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(PercentsCompletedText));
                OnPropertyChanged(nameof(HasPreviousAnswer));
                OnPropertyChanged(nameof(QuestionNumberText));
                OnPropertyChanged(nameof(IsLastQuestion));
                OnPropertyChanged(nameof(CurrentQuestionNumber));
            }
        }

        // Stores the answers for the current object in the Test Model
        private List<QuizAnswer> currentQuestionAnswers = new List<QuizAnswer>();
        public List<QuizAnswer> CurrentQuestionAnswers
        {
            get => currentQuestionAnswers;  // Get the value of this property
            set                             // Set the value of this property
            {
                if (object.Equals(currentQuestionAnswers, value)) { return; }

                currentQuestionAnswers = value;
                OnPropertyChanged(nameof(CurrentQuestionAnswers));
            }
        }

        // Computed Property - Determines how far along the user is with the test and is displayed in a progress bar.
        public float Progress
        {
            get
            {
                // This is the fraction of questions reached, counting the one on screen. Question
                // 3 of 10 gives 0.3.
                var t = (float)CurrentQuestionNumber / (float)Test.TotalQuestions;
                return t;
            }
        }

        // Computed Property - Displays a percentage number for the progress bar
        public string PercentsCompletedText => $"{(int)(Progress * 100)}% completed";

        // Computed Proeprty - Checks to see if user has made a determination of the correct answer
        public bool HasUserAnswer
        {
            get
            {
                // With no question there is no answer, and the Next button stays dimmed.
                if (CurrentQuestion == null) { return false; }
                return CurrentQuestion.UserAnswer != null;
            }
        }

        // Computed Property - Sets the opacity level for the Next button
        public double NextButtonOpacity => HasUserAnswer ? 1 : 0.5;

        // Computed Property - Determines if UI should show Previous Button
        public bool HasPreviousAnswer => CurrentQuestionNumber > 1;

        // Computed Property - Builds a question number string for the UI
        public string QuestionNumberText => $"{CurrentQuestionNumber} / {Test.TotalQuestions}";

        // Computed Property  - Determines if we are at the last question
        public bool IsLastQuestion => CurrentQuestionNumber == Test.TotalQuestions;


        //
        // Current Question Getter Helpers
        //

        // Computed Property - Gets the current questions text
        public string Question => CurrentQuestion.Question ?? "";

        // Computed Property - Gets the current questions documentation title
        public string DocumentationTitle => CurrentQuestion?.DocumentationTitle;

        // Computed Property - Gets the current questions doc article url
        public string ArticleUrl => CurrentQuestion?.ArticleUrl;

        // Computed Property - Gets the current questions category title
        public string CategoryTitle => Category?.Title;

        #endregion

        #region == Methods ==

        // Initializes the base properties after a new Category was selected and the Test object is ready to use
        void UpdateProperties()
        {
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(PercentsCompletedText));
            OnPropertyChanged(nameof(HasUserAnswer));
            OnPropertyChanged(nameof(HasPreviousAnswer));
            OnPropertyChanged(nameof(NextButtonOpacity));

            OnPropertyChanged(nameof(CategoryTitle));
            OnPropertyChanged(nameof(Question));

            // The answer wrappers are rebuilt each time a question is shown, so their Number,
            // height and selection state always match the current question.
            int number = 0;
            // Storage variable - Recreates the CurrentQuestionAnswers list and populats the "Number" property
            var currQAnswers = CurrentQuestion.Answers.Select(a => new QuizAnswer { Answer = a, Number = ++number }).ToList();

            // Exits method if CurrentQuestionAnswers is empty
            if (!currQAnswers.Any())
            {
                return;
            }

            // Storage variable that recreates the AnswerLabelHeight list with the maximum value of all the answer labels
            double maxHeight = currQAnswers.Max(a => a.CalculateAnswerLabelHeight());

            // Makes sure the maximum answer label height is at least 55
            maxHeight = Math.Max(maxHeight, 55);

            // Sets the "AnswerLabelHeight" properties to maximum label height
            currQAnswers.ForEach(a => a.AnswerLabelHeight = maxHeight);

            // Sets the CurrentQuestionAnswers property to contain the "Number" and "AnswerLabelHeight" properties
            CurrentQuestionAnswers = currQAnswers;

            // Checks if user has attempted to select an answer already
            if (CurrentQuestion.UserAnswer != null)
            {
                // Highlights the previous selected answer
                CurrentQuestionAnswers[CurrentQuestion.UserAnswer.Value - 1].IsSelected = true; ;
            }
        }

        // Sets the current question number to 1 and sets session's initial questions
        public void Start()
        {
            // The number is set before the question, so the position texts are raised first.
            // UpdateProperties comes last because it reads the new CurrentQuestion.
            CurrentQuestionNumber = 1;
            // Questions is indexed from 0, while CurrentQuestionNumber counts from 1.
            CurrentQuestion = Test.Questions[0];
            UpdateProperties();
        }

        // Increments the question number to go to the next question
        // Returns: True if a question number change succeeds
        public bool Next()
        {
            // Stops the method and returns False if user is on the last question
            if (CurrentQuestionNumber == Test.TotalQuestions)
            {
                return false;
            }

            // Asserts that the current question has been answered by user
            if (CurrentQuestion != null)
            {
                App.Assert(CurrentQuestion.UserAnswer.HasValue, "No User Answer for question");
            }

            // Advance to next question
            CurrentQuestionNumber++;
            // Question number n sits at index n - 1.
            CurrentQuestion = Test.Questions[CurrentQuestionNumber - 1];
            UpdateProperties();

            // Return true if user successfully moved up a question number
            return true;
        }

        // Decrements the question number to go to the previous question
        // Returns: True if a question number change succeeds
        public bool Previous()
        {
            // Stops the method and returns false if user is on the first question
            if (CurrentQuestionNumber <= 1)
            {
                return false;
            }

            // Declining the question number
            CurrentQuestionNumber--;
            // Question number n sits at index n - 1.
            CurrentQuestion = Test.Questions[CurrentQuestionNumber - 1];
            UpdateProperties();

            // Return true if user successfully moved down a question number
            return true;
        }

        // Sets the CurrentQuestion property upon user selecting an answer for the current question 
        // Paramateters: answer - The answer the user chose
        public void OnAnswerSelected(QuizAnswer answer)
        {
            // Restores the answer vies back to their origninal non-highlighted color
            foreach (var a in CurrentQuestionAnswers)
            {
                a.IsSelected = false;
            }

            // Configures the user answer with the choice selected
            answer.IsSelected = true;
            // The answer's 1-based Number is stored, which UpdateProperties later uses to restore
            // the highlight.
            CurrentQuestion.UserAnswer = answer.Number;

            // Notify if these states have changed
            OnPropertyChanged(nameof(HasUserAnswer));
            OnPropertyChanged(nameof(HasPreviousAnswer));
            OnPropertyChanged(nameof(NextButtonOpacity));
        }

        #endregion

        #region == Q U I Z A N S W E R ==

        // Serves as the ViewModel of the Answer component
        public class QuizAnswer : ViewModelBase
        {
            #region == Properties ==

            // Stores the answer text
            string answer;
            public string Answer
            {
                get => answer;                              // Get the value of this property
                set                                         // Set the value of this property
                {
                    // Don't do anything if the change is the same
                    if (string.Equals(answer, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    answer = value;     // Set property value

                    // Notify of the change
                    OnPropertyChanged(nameof(AnswerFullText));
                    OnPropertyChanged(nameof(Answer));
                }
            }

            // Returns the full text that displays on the screen
            public string AnswerFullText => $"{(char)(Number - 1 + 'a')}) {Answer}"; // Turn the number into a letter a, b, c, etc

            // Stores whether the view's state is in "Selected" mode
            bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;         // Get the value of this property
                set                         // Set the value of this property
                {
                    // Don't do anything if the change is the same
                    if (_isSelected == value)
                    {
                        return;
                    }

                    // Sets the "IsSelected" property
                    SetProperty(ref _isSelected, value);

                    // Notify UI state for these properties has changed
                    OnPropertyChanged(nameof(AnswerBackground));
                    OnPropertyChanged(nameof(AnswerCircleImage));
                    OnPropertyChanged(nameof(AnswerTextColor));
                }
            }

            // Stores the answer's number
            int number;
            public int Number
            {
                get => number;              // Get the value of this property
                set                         // Set the value of this property
                {
                    // Don't do anything if the change is the same
                    if (number == value)
                    {
                        return;
                    }

                    // Sets the "Number" property
                    number = value;

                    // Notify of the change
                    OnPropertyChanged(nameof(AnswerFullText));
                    OnPropertyChanged(nameof(IsFirstAnswer));
                    OnPropertyChanged(nameof(Number));

                }
            }

            // Computed Property - Returns a Color for the view's background depending on "IsSelected" value
            public Color AnswerBackground => IsSelected ? Color.FromHex("#330066") : Color.White;

            // Computed Property - Returns a Image for the view's Radio Image lefthand side
            public ImageSource AnswerCircleImage => IsSelected ? "circle_check" : "circle";

            // Computed Property - Returns a Color for the answer item's text color
            public Color AnswerTextColor => IsSelected ? Color.FromHex("#330066") : Color.Black;

            // Stores an Image for the Result Page to show Correct/Incorrect
            ImageSource answerCorrectImage;
            public ImageSource AnswerCorrectImage
            {
                get => answerCorrectImage;  // Get the value of this property
                set                         // Set the value of this property
                {
                    // Don't do anything if the change is the same
                    if (object.Equals(answerCorrectImage, value))
                    {
                        return;
                    }

                    // Sets the "AnswerCorrectImage" property
                    answerCorrectImage = value;

                    // Notify of the change
                    OnPropertyChanged(nameof(AnswerCorrectImage));
                }
            }

            // Computed Property - Returns true if the answer number is 1st
            public bool IsFirstAnswer => Number == 1;

            // Stores the answer label height
            double answerLabelHeight;
            public double AnswerLabelHeight
            {
                get => answerLabelHeight;   // Get the value of this property
                set                         // Set the value of this property
                {
                    // Don't do anything if the change is the same
                    if (answerLabelHeight == value)
                    {
                        return;
                    }

                    // Sets the "AnswerLabelHeight" property
                    answerLabelHeight = value;

                    // Notify of the change
                    OnPropertyChanged(nameof(AnswerLabelHeight));
                }
            }

            #endregion

            #region == Methods ==

            // Calculates the amount of space that the "Answer" text will take up
            // Returns: The new "AnswerLabelHeight" value
            public double CalculateAnswerLabelHeight()
            {
                // Stores a default height of 120 for the answer label height value
                double defaultHeight = 120;

                // Try/catch method  that determines the amount of height for answer label text
                try
                {
                    // Returns the default height when there is no answer text
                    if (string.IsNullOrWhiteSpace(Answer))
                    {
                        return defaultHeight; // exit the method and stop
                    }

                    // Storage variable that's used to calculate the size of the user content
                    double size = Device.GetNamedSize(Xamarin.Forms.NamedSize.Default, typeof(Label));
                    // The 90 points subtracted from the screen width must match the margins around
                    // the answer frame in the layout. If they differ, the measured height will not
                    // match the rendered label.
                    double width = Sizing.WidthInPoints - 90; // Must always match the frame size defined in xaml

                    // Calculates the amount of height required for the answer text
                    var answerHeight = DependencyService.Get<ITextMeter>().MeasureTextSize(AnswerFullText, width, size);
                    return answerHeight;
                }

                // Catches the exception and returns the default value for "AnswerHeight" (i.e. 120)
                catch
                {
                    return defaultHeight;
                }
            }

            #endregion
        }
        #endregion
    }
}
