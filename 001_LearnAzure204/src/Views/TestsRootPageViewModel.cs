using LearnAzure204.ViewModels;

namespace LearnAzure204.Views
{
    /// <summary>
    /// Backs TestsRootPage: which of the two views is shown, and the favourites' view model that
    /// LearnFavoritesView reads through TestsRootPage.ViewModel.
    /// </summary>
    public class TestsRootPageViewModel : ViewModelBase
    {
        private bool _isFavoritesVisible;

        public LearnFavoritesTabViewModel LibraryFavoritesViewModel { get; } = new LearnFavoritesTabViewModel();

        public bool IsFavoritesVisible
        {
            get => _isFavoritesVisible;
            set
            {
                if (SetProperty(ref _isFavoritesVisible, value))
                    OnPropertyChanged(nameof(IsTestsVisible));
            }
        }

        public bool IsTestsVisible => !IsFavoritesVisible;
    }
}
