/*
 * Shows one review's text and its reading controls, keeping all page state in one static view
 * model shared by every instance so that static helpers can reach it. InitPage fills that model
 * from a ReviewModel, works out next and previous availability through StorageLibrary, and renders
 * on a background task that clears IsBusy on the main thread. Font size and dark theme are read
 * from StorageUsers when the page is built and each time it appears, and are saved back when it
 * disappears or the theme changes. Taps and swipes toggle panels or move to a neighbouring review
 * by calling InitPage again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using LearnAzure204.DAL;
using LearnAzure204.Models;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadReviewPage : ContentPage
    {
        public static ReadReviewPageViewModel ViewModel { get; set; } = new ReadReviewPageViewModel();
		/// <summary>
		/// Last constructed page; while it is null, RenderReview returns at once and leaves IsBusy
		/// as it was.
		/// </summary>
		static ReadReviewPage _instance;

		public ReadReviewPage()
		{
			InitializeComponent();

            _instance = this;
			BindingContext = ViewModel;

            ReadSettings();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

			// On UWP the constructor renders the current ReviewModel itself, synchronously,
			// setting IsBusy first so that RenderReview can clear it.
			if (Device.RuntimePlatform == Device.UWP)
			{
				ViewModel.IsBusy = true;
				RenderReview(ViewModel.ReviewModel);
			}
		}

		protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Slider moves only change the view model, so leaving the page is where the font size
            // gets stored.
            SaveSettings();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

         ReadSettings();
		}

		static void SaveSettings()
        {
            StorageUsers.SaveReviewSettings(ViewModel.ReviewFontSize, ViewModel.IsDarkTheme);
        }

        [HandleExceptions]
		static void ReadSettings()
		{
            // Comparing with true makes a missing user or a null flag mean light theme; the font
            // size keeps its current value unless a custom one is stored.
            ViewModel.IsDarkTheme = StorageUsers.Me?.is_dark_theme == true;
            if (StorageUsers.Me?.custom_font_size != null)
				ViewModel.ReviewFontSize = StorageUsers.Me.custom_font_size.Value;
		}

		static void RenderReview(ReviewModel reviewModel)
		{
            if (_instance == null)
                return;

            // Loads the text on the calling thread, which is a background task when reached from
            // InitPage, then moves the UI updates to the main thread.
            reviewModel.GetReviewText();

            Device.BeginInvokeOnMainThread( () => 
            {
                ViewModel.IsBusy = false;

                ShowPopupOnFirstOpenningOldReview();
            });
		}

        [HandleExceptionsAlert]
		static void ShowPopupOnFirstOpenningOldReview()
		{
            // The alert appears only when this flag is not true and the issue number parses as an
            // integer of 20 or less; for example "7" shows it, while "21" or "7a" do not.
            if (StorageUsers.Me.is_old_review_opened == true)
                return;

			if (!int.TryParse(ViewModel.ReviewModel.IssueNumber, out int issueNumber))
				return;

			if (issueNumber > 20)
				return;

			Xamarin.Forms.Application.Current.MainPage.DisplayAlert("If you’re wondering why this review looks a little different, it's because we revamped our design from August 2019 onwards 😊", "", "Noted");
            StorageUsers.SaveTrackingFlags(null, true);
		}
        
        [HandleExceptions]
		public static bool InitPage(ReviewModel reviewModel, bool switchReview = true, bool isAudioAvailable = true, bool isForYouList = false)
        {
			// A locked review returns false before anything on the view model changes.
			if (reviewModel?.IsLockedContent == true)
                return false;
            
            ViewModel.Title = reviewModel.StudyTitle;
            ViewModel.IsForYouList = isForYouList;

			ViewModel.IsNextReviewAvailable = StorageLibrary.GetNextReview(reviewModel, isForYouList) != null;
			ViewModel.IsPrevReviewAvailable = StorageLibrary.GetPrevReview(reviewModel, isForYouList) != null;

            ViewModel.IsAudioAvailable = isAudioAvailable;
			ViewModel.ReviewModel = reviewModel;

            // The switch controls appear only when the caller allows them and at least one
            // neighbouring review exists.
            ViewModel.IsSwitchReviewVisible = switchReview && (ViewModel.IsNextReviewAvailable || ViewModel.IsPrevReviewAvailable);

            ViewModel.IsBusy = true;

			// Not awaited, so InitPage returns true before rendering ends; a rendering exception
			// becomes an error alert and clears IsBusy on the main thread.
			_ = Task.Run(() =>
			{
				try
				{
					RenderReview(reviewModel);
				}
				catch (Exception ex)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ViewModel.IsBusy = false;
						App.Error("Unable to load review - " + ex.Message, "Error");
					});
				}
			});

			return true;
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            AppShell.Back();
        }

        void TextButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsTextSettingsVisible = !ViewModel.IsTextSettingsVisible;
        }

        async void DownloadButton_Clicked(object sender, EventArgs e)
        {
			try
			{
				// Text that is already downloaded gets an information alert and leaves the button
				// state as it is.
				if (ViewModel.ReviewModel.IsTextDownloaded)
				{
					App.AlertAsync("Review already downloaded", "Information");
					return;
				}

				// The button stays disabled after a successful download and is re-enabled only in
				// the catch block.
				ViewModel.IsDownloadButtonEnabled = false;
				await SharedRoutines.DownloadReview(ViewModel.ReviewModel, (r) => { ViewModel.UpdateUI(); }, showMenu: false, isText: true);
			}
			catch (Exception ex)
			{
				 ViewModel.IsDownloadButtonEnabled = true;
				 App.Error("Unable to download review - " + ex.Message, "Error");
			}
		}

        async void StarButton_Clicked(object sender, EventArgs e)
        {
			App.AlertAsync("TODO: not implemented", "Information");
		}

        [HandleExceptions]
        void SwitchThemeButton_Clicked(object sender, EventArgs e)
        {
            // Both theme buttons share this handler; the sender decides dark or light, and picking
            // the current theme does nothing.
            bool newValue = sender == _darkThemeButton;
            if (ViewModel.IsDarkTheme == newValue)
                return;

			ViewModel.IsDarkTheme = newValue;
            ViewModel.IsTextSettingsVisible = false;

			_textSlider.SwitchToDarkTheme(ViewModel.IsDarkTheme);
			SaveSettings();
		}

        [HandleExceptions]
        void TextSizeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Not saved here; the value is stored on disappearing or on a theme switch.
            ViewModel.ReviewFontSize = e.NewValue;
        }

        async Task NextPrevReview(bool isNext)
        {
            try
            {
                bool isForYouList = ViewModel.IsForYouList;

                ReviewModel newValue = isNext ? StorageLibrary.GetNextReview(ViewModel.ReviewModel, isForYouList) :
                                                StorageLibrary.GetPrevReview(ViewModel.ReviewModel, isForYouList);

                if (newValue == null)
                    return;

                // The result of InitPage is ignored, so a locked neighbour leaves the page as it
                // was, though it still scrolls to the top.
                InitPage(newValue, true, true, isForYouList);
                await _scrollView.ScrollToAsync(0, 0, false);
            }
            catch (Exception ex)
			{
				App.Error(ex.Message, "Error");
            }
        }

        async void PrevReview_Tapped(object sender, EventArgs e)
        {
            await NextPrevReview(false);
        }

        async void NextReview_Tapped(object sender, EventArgs e)
        {
            await NextPrevReview(true);
        }

        void LeftSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A left swipe goes to the next review and a right swipe to the previous one, each
            // only when that neighbour exists and the switch controls are visible.
            if (!ViewModel.IsNextReviewAvailable || !ViewModel.IsSwitchReviewVisible)
                return;

            NextReview_Tapped(sender, e);
        }

        void RightSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (!ViewModel.IsPrevReviewAvailable || !ViewModel.IsSwitchReviewVisible)
                return;

            PrevReview_Tapped(sender, e);
        }

        void ReviewTextContent_Tapped(object sender, EventArgs e)
        {
            // With the text settings panel open, a tap only closes it; otherwise the tap toggles
            // the share button.
            if (!ViewModel.IsTextSettingsVisible)
                ViewModel.IsShareButtonVisible = !ViewModel.IsShareButtonVisible;

            ViewModel.IsTextSettingsVisible = false;
        }

        void ReviewPanel_Tapped(object sender, EventArgs e)
        {
            // Same toggle rule as a tap on the review text.
            if (!ViewModel.IsTextSettingsVisible)
                ViewModel.IsShareButtonVisible = !ViewModel.IsShareButtonVisible;

            ViewModel.IsTextSettingsVisible = false;
        }
        
        void Author_Tapped(object sender, EventArgs e)
        {

        }
    }
}
