/*
 * Bindable state of a review reader. Setting a different ReviewModel refreshes every binding
 * through UpdateUI, since the author, cover, download image and star image are all read through
 * the review. IsDarkTheme drives the panel and toolbar colour, the back image and the two theme
 * buttons' styles, and its setter raises each of them. IsShareButtonVisible likewise raises
 * IsGrayButtonsVisible. Button styles are looked up in the application resources by key on every
 * read.
 */
using LearnAzure204.Models;
using LearnAzure204.ViewModels;
using Xamarin.Forms;

namespace LearnAzure204.Views
{
    /// <summary>
    /// Backs ReadReviewPage: the review shown, its neighbours, the toolbar images and the reading
    /// settings (font size, light or dark theme). Title comes from ViewModelBase.
    /// </summary>
    public class ReadReviewPageViewModel : ViewModelBase
    {
        private ReviewModel _reviewModel;
        private bool _isForYouList;
        private bool _isAudioAvailable;
        private bool _isNextReviewAvailable;
        private bool _isPrevReviewAvailable;
        private bool _isSwitchReviewVisible;
        /// <summary>
        /// The download button starts enabled, the share button visible and the font at 16, until
        /// the page changes them.
        /// </summary>
        private bool _isDownloadButtonEnabled = true;
        private bool _isTextSettingsVisible;
        private bool _isShareButtonVisible = true;
        private bool _isDarkTheme;
        private double _reviewFontSize = 16;

        public ReviewModel ReviewModel
        {
            get => _reviewModel;
            set
            {
                // Only a different instance triggers the refresh. After changing the current
                // review's flags, call UpdateUI yourself.
                if (SetProperty(ref _reviewModel, value))
                    UpdateUI();
            }
        }

        public bool IsForYouList
        {
            get => _isForYouList;
            set => SetProperty(ref _isForYouList, value);
        }

        public bool IsAudioAvailable
        {
            get => _isAudioAvailable;
            set => SetProperty(ref _isAudioAvailable, value);
        }

        public bool IsNextReviewAvailable
        {
            get => _isNextReviewAvailable;
            set => SetProperty(ref _isNextReviewAvailable, value);
        }

        public bool IsPrevReviewAvailable
        {
            get => _isPrevReviewAvailable;
            set => SetProperty(ref _isPrevReviewAvailable, value);
        }

        public bool IsSwitchReviewVisible
        {
            get => _isSwitchReviewVisible;
            set => SetProperty(ref _isSwitchReviewVisible, value);
        }

        public bool IsDownloadButtonEnabled
        {
            get => _isDownloadButtonEnabled;
            set => SetProperty(ref _isDownloadButtonEnabled, value);
        }

        public bool IsTextSettingsVisible
        {
            get => _isTextSettingsVisible;
            set => SetProperty(ref _isTextSettingsVisible, value);
        }

        /// <summary>
        /// Toggled by a tap on the review; the toolbar is shown with it.
        /// </summary>
        public bool IsShareButtonVisible
        {
            get => _isShareButtonVisible;
            set
            {
                if (SetProperty(ref _isShareButtonVisible, value))
                    OnPropertyChanged(nameof(IsGrayButtonsVisible));
            }
        }

        /// <summary>
        /// Mirrors IsShareButtonVisible and has no field, so it depends on that setter's extra
        /// notice.
        /// </summary>
        public bool IsGrayButtonsVisible => IsShareButtonVisible;

        public bool IsDarkTheme
        {
            get => _isDarkTheme;
            set
            {
                if (SetProperty(ref _isDarkTheme, value))
                {
                    OnPropertyChanged(nameof(ThemePanelColor));
                    OnPropertyChanged(nameof(ToolbarBackground));
                    OnPropertyChanged(nameof(BackImage));
                    OnPropertyChanged(nameof(LightThemeButtonStyle));
                    OnPropertyChanged(nameof(DarkThemeButtonStyle));
                }
            }
        }

        public double ReviewFontSize
        {
            get => _reviewFontSize;
            set => SetProperty(ref _reviewFontSize, value);
        }

        /// <summary>
        /// Null while no review is set, as is ReviewCover.
        /// </summary>
        public string Author => ReviewModel?.Author;

        public string ReviewCover => ReviewModel?.ImageUrl;

        /// <summary>
        /// Dark theme gives the colour #2E323A and light gives white.
        /// </summary>
        public Color ThemePanelColor => IsDarkTheme ? Color.FromHex("#2E323A") : Color.White;

        /// <summary>
        /// Follows the panel colour, so the theme setter raises both.
        /// </summary>
        public Color ToolbarBackground => ThemePanelColor;

        /// <summary>
        /// A constant, so it never needs a change notice.
        /// </summary>
        public double ToolbarHeight => 40;

        public string BackImage => IsDarkTheme ? "back_white" : "back";

        public string TextImage => "text_settings";

        /// <summary>
        /// Comparing with true makes a missing review count as not downloaded, giving "download".
        /// </summary>
        public string DownloadImage => ReviewModel?.IsTextDownloaded == true ? "downloaded" : "download";

        /// <summary>
        /// A missing review, or one not marked favourite, gives "star_empty".
        /// </summary>
        public string StarImage => ReviewModel?.IsFavorite == true ? "star" : "star_empty";

        /// <summary>
        /// The active theme's button is drawn as selected, using the styles of App.xaml.
        /// </summary>
        public Style LightThemeButtonStyle => AppStyle(IsDarkTheme ? "WhiteButton" : "SelectedButton");

        /// <summary>
        /// The opposite of LightThemeButtonStyle, so exactly one of the two theme buttons is drawn
        /// as selected.
        /// </summary>
        public Style DarkThemeButtonStyle => AppStyle(IsDarkTheme ? "SelectedButton" : "WhiteButton");

        /// <summary>
        /// Tells the bindings that the review's state (download, favourite, cover) has changed.
        /// </summary>
        public void UpdateUI()
        {
            RaiseAllProperties();
        }

        /// <summary>
        /// Returns null when there is no current application or resource dictionary, when the key
        /// is missing, or when the entry is not a Style.
        /// </summary>
        static Style AppStyle(string key)
        {
            object style = null;
            // The null-conditional operators skip TryGetValue when there is no application or
            // dictionary, which leaves style null.
            Application.Current?.Resources?.TryGetValue(key, out style);
            return style as Style;
        }
    }
}
