/*
 * Holds the state a quiz start screen binds to: a category whose cover image and parent title are
 * exposed as derived properties, a read-confirmation flag that drives a checkbox image and button
 * opacity, and a question-count line. Each setter returns early on an unchanged value, and
 * otherwise notifies every property derived from it so bound controls refresh together.
 */
using System;
using LearnAzure204.Models;
using LearnAzure204.ViewModels;
using Xamarin.Forms;

namespace LearnAzure204.Views
{
    public class StartTestViewModel : ViewModelBase
    {
        // Fields
        private Category _categoryModel = new Category();
        public Category CategoryModel
        {
            get
            {
                return _categoryModel;
            }

            set
            {
                // object.Equals, so reassigning the same instance raises no notifications.
                if (Equals( _categoryModel, value))
                {
                    return;
                }
                
                _categoryModel = value;
                
                // CategoryImage and SectionTitle read through CategoryModel, so they must be
                // re-read when it is replaced.
                this.OnPropertyChanged(nameof(CategoryImage));
                this.OnPropertyChanged(nameof(SectionTitle));
                this.OnPropertyChanged(nameof(CategoryModel));
            }
        }
        private bool _isReadConfirmed;

        // Properties exposed to the view
        public string CategoryImage {
            // No null check here, so CategoryModel must be non-null whenever this is read.
            get => CategoryModel.CoverImage;
            set
            {
                if (String.Equals(CategoryImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Writes into the shared Category instance rather than replacing it.
                CategoryModel.CoverImage = value;
                this.OnPropertyChanged(nameof(CategoryImage));
            }
        }

        /// <summary>
        /// Yields null if CategoryModel or its Parent is null.
        /// </summary>
        public string SectionTitle => CategoryModel?.Parent?.Title;

        public bool IsReadConfirmed
        {
            get { return _isReadConfirmed; }
            set
            {
                if (_isReadConfirmed == value)
                {
                    return;
                }

                _isReadConfirmed = value;
                this.OnPropertyChanged(nameof(ReadConfirmedImage));
                this.OnPropertyChanged(nameof(TakeQuizButtonOpacity));
                this.OnPropertyChanged(nameof(IsReadConfirmed));
            }
        }

        /// <summary>
        /// Each string converts implicitly to an ImageSource.
        /// </summary>
        public ImageSource ReadConfirmedImage => 
            IsReadConfirmed ? "quiz_start_checked" : "quiz_start_unchecked";

        /// <summary>
        /// Unconfirmed gives 0.5, a half-transparent button; confirmed gives 1.
        /// </summary>
        public double TakeQuizButtonOpacity => IsReadConfirmed ? 1 : 0.5;

        private string _totalQuestionsLine;
        public string TotalQuestionsLine
        {
            get { return _totalQuestionsLine;}
            set
            {
                // Two nulls compare equal, so setting null again notifies nothing.
                if(String.Equals(_totalQuestionsLine, value, StringComparison.Ordinal))
                {
                    return;
                }

                _totalQuestionsLine = value;
                this.OnPropertyChanged(nameof(TotalQuestionsLine));
            }
        }
    }
}
