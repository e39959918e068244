/*
 * Shows a quiz answer result in a popup: Show wraps the answer in a view model, binds a new page
 * to it and pushes it; OK closes every open popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupQuizAnswer : PopupPage
	{
		public static PopupQuizAnswer _activePopup;
		/// <summary>
		/// Static, so the link handler always reads the view model from the latest Show call.
		/// </summary>
		static PopupQuizAnswerViewModel _viewModel;

		public PopupQuizAnswer ()
		{
			InitializeComponent ();
		}

		public static void Show (QuizResultsSummaryViewModel.AnswerResult answerResult)
		{
			_viewModel = new PopupQuizAnswerViewModel (answerResult);
			_activePopup = new PopupQuizAnswer {
				BindingContext = _viewModel
			};

			PopupNavigation.Instance.PushAsync (_activePopup);
		}

		void OkButton_Tapped (object sender, EventArgs e)
		{
			_activePopup = null;
			// Skips popping when no popup is on the stack.
			if (PopupNavigation.Instance.PopupStack.Count == 0) return;

			PopupNavigation.Instance.PopAllAsync ();
		}

		void ArticleUrl_Tapped (object sender, EventArgs e)
		{
			try {
				Launcher.OpenAsync (_viewModel.ArticleUrl);
			} catch (Exception ex) {
				App.Error ("Unable to open url - " + ex.Message, "Error", "OK");
			}
		}
	}
}
