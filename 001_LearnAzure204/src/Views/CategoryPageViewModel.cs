/*
 * The section title and the category one category page shows. CoverImage and Articles are null
 * until a category is set.
 */
using System.Collections.Generic;
using LearnAzure204.Models;
using LearnAzure204.ViewModels;

namespace LearnAzure204.Views
{
    /// <summary>
    /// Backs CategoryPage: Title comes from ViewModelBase; the cover and the articles are read
    /// from the category.
    /// </summary>
    public class CategoryPageViewModel : ViewModelBase
    {
        private string _sectionTitle;
        private Category _categoryModel;

        public string SectionTitle
        {
            get => _sectionTitle;
            set => SetProperty(ref _sectionTitle, value);
        }

        public Category CategoryModel
        {
            get => _categoryModel;
            set
            {
                // Both derived properties are read through the category, so replacing it must
                // announce them too, or the page would keep the old cover and list.
                if (SetProperty(ref _categoryModel, value))
                {
                    OnPropertyChanged(nameof(CoverImage));
                    OnPropertyChanged(nameof(Articles));
                }
            }
        }

        public string CoverImage => CategoryModel?.CoverImage;

        /// <summary>
        /// Returns the category's own list. Adding to or removing from it raises no notification
        /// here.
        /// </summary>
        public List<Article> Articles => CategoryModel?.Articles;
    }
}
