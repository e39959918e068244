/*
 * Shows the favorite categories and articles held in a shared view model and lets the user
 * unfavorite one with an undo option. InitView marks two categories and two articles as favorites
 * in LearnStorage, then rebuilds the view model's collections from the stored favorites. The star
 * button hands the item to MarkFavorite with LearnStorage.RemoveFromFavorites, removes it from
 * whichever list holds it, and sets an undo action that reinserts it. Tapping an item shows its
 * title in an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LearnAzure204.Models;
using MethodBoundaryAspect.Fody.Attributes;

using static LearnAzure204.SharedRoutines;


namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LearnFavoritesView : ContentView
    {
        static bool _isInitialized;
        /// <summary>
        /// Read through TestsRootPage on every access rather than cached, so all instances and the
        /// static methods share one view model.
        /// </summary>
        public static LearnFavoritesTabViewModel ViewModel => TestsRootPage.ViewModel.LibraryFavoritesViewModel;


        public LearnFavoritesView()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        [HandleExceptionsAlert]
        public static void InitView()
        {
            // Needs at least two categories and two articles in LearnStorage, or the indexing
            // throws.
            LearnStorage.AddFavoriteItem(LearnStorage.Categories[0]);
            LearnStorage.AddFavoriteItem(LearnStorage.Categories[1]);

            LearnStorage.AddFavoriteItem(LearnStorage.Articles[0]);
            LearnStorage.AddFavoriteItem(LearnStorage.Articles[1]);

            // View모델 정보 설정
            (var categories, var articles) = LearnStorage.GetFavoriteCategories();
            ViewModel.FavoriteCategories = new ObservableCollection<Category>(categories);
            ViewModel.FavoriteArticles = new ObservableCollection<Article>(articles);
            // Drives whether the articles section reports content; recomputed from the new
            // collection.
            ViewModel.HasArticles = ViewModel.FavoriteArticles.Any();
        }

        async void StarButton_Clicked(object sender, EventArgs e)
        {
            // The tapped star's binding context is the list item; if it is not a ContentBase,
            // favoriteItem is null.
            var favoriteItem = (sender as BindableObject).BindingContext as ContentBase;

            // 반영을 위해 즐겨찾기 항목 전파 및 디비에 저장
            await MarkFavorite(favoriteItem, LearnStorage.RemoveFromFavorites);

            // 항목을 지우고 데이터 바인딩 다시
            int favIndex = Xamarin.Forms.Internals.EnumerableExtensions.IndexOf<ContentBase>(ViewModel.FavoriteCategories, favoriteItem);
            int articleIndex = Xamarin.Forms.Internals.EnumerableExtensions.IndexOf<ContentBase>(ViewModel.FavoriteArticles, favoriteItem);
            // A list that does not hold the item gives -1 and is left unchanged.
            if (favIndex >= 0)
            {
                // 카테고리 삭제
                ViewModel.FavoriteCategories.RemoveAt(favIndex);
                favoriteItem.IsFavorite = false;
            }
            if (articleIndex >= 0)
            {
                ViewModel.FavoriteArticles.RemoveAt(articleIndex);
                // Removing the last article turns HasArticles false, e.g. one article left gives
                // Any() == false.
                ViewModel.HasArticles = ViewModel.FavoriteArticles.Any();
                favoriteItem.IsFavorite = false;
            }

            // 팝업 텍스트 구성
            var undoPopupText = favoriteItem is Category ? "Category topic" : "Documentation article";
            undoPopupText += " was unfavorited";
            ViewModel.UndoPopupText = undoPopupText;

            // 실행취소 코드
            ViewModel.UndoAction = async () =>
            {
                // The indexes are captured here, so undo puts the item back at the position it was
                // removed from; items not found in either list are not restored.
                if (favIndex >= 0)
                {
                    // 카테고리 다시복구
                    ViewModel.FavoriteCategories.Insert(favIndex, favoriteItem as Category);
                    favoriteItem.IsFavorite = true;
                    await MarkFavorite(favoriteItem, LearnStorage.AddFavoriteItem);
                }
                if (articleIndex >= 0)
                {
                    ViewModel.FavoriteArticles.Insert(articleIndex, favoriteItem as Article);
                    // The list just received an item, so it cannot be empty.
                    ViewModel.HasArticles = true;
                    favoriteItem.IsFavorite = true;
                    await MarkFavorite(favoriteItem, LearnStorage.AddFavoriteItem);
                }
            };

            // 언두 팝업 보이기
            UndoPopup.Show(ViewModel);
        }

        [HandleExceptionsAlert]
        void FavoriteItem_Tapped(object sender, System.EventArgs e)
        {
            var favoriteItem = (sender as BindableObject).BindingContext as ContentBase;

            // The null-conditional shows an alert with null text instead of throwing when the
            // binding context is not a ContentBase.
            App.Alert(favoriteItem?.TitleAndNumber);
        }
    }
}
