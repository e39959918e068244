/*
 * Bindable state for a favourites tab: two observable collections, a flag for whether there are
 * any articles, and the undo text and action that UndoPopup binds to and runs.
 */
using System;
using System.Collections.ObjectModel;
using LearnAzure204.Models;
using LearnAzure204.ViewModels;

namespace LearnAzure204.Views
{
    /// <summary>
    /// Backs LearnFavoritesView: the favourite categories and articles, and what UndoPopup shows
    /// and runs after an item is unfavourited.
    /// </summary>
    public class LearnFavoritesTabViewModel : ViewModelBase
    {
        private ObservableCollection<Category> _favoriteCategories = new ObservableCollection<Category>();
        private ObservableCollection<Article> _favoriteArticles = new ObservableCollection<Article>();
        private bool _hasArticles;
        private string _undoPopupText;

        /// <summary>
        /// Replacing a collection raises a notice here, while adding or removing items is reported
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Category> FavoriteCategories
        {
            get => _favoriteCategories;
            set => SetProperty(ref _favoriteCategories, value);
        }

        public ObservableCollection<Article> FavoriteArticles
        {
            get => _favoriteArticles;
            set => SetProperty(ref _favoriteArticles, value);
        }

        /// <summary>
        /// Stored separately rather than derived from FavoriteArticles, so it has to be set
        /// whenever the article list changes.
        /// </summary>
        public bool HasArticles
        {
            get => _hasArticles;
            set => SetProperty(ref _hasArticles, value);
        }

        public string UndoPopupText
        {
            get => _undoPopupText;
            set => SetProperty(ref _undoPopupText, value);
        }

        /// <summary>
        /// A plain auto-property with no notification. UndoPopup reads it when Undo is tapped, and
        /// when it is null the tap does nothing beyond closing.
        /// </summary>
        public Action UndoAction { get; set; }
    }
}
