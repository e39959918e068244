/*
 * Displays the results summary of a finished quiz, with every page instance bound to one static
 * view model. InitPage must run first: it stores the test, can pre-fill answers for testing, then
 * has the view model build the summary, reporting any exception through App.Error and returning
 * false. Tapping an answer opens a popup for it, and both Done and back return to the main page.
 * Content blocking always runs on the main thread.
 */
using LearnAzure204.Models;
using LearnAzure204.Services;
using LearnAzure204.ViewModels;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuizResultsSummary : ContentPage, IUIBridge, IBackButtonHandler
    {
		#region Variables

		private static QuizResultsSummary _instance;

		/// <summary>
		/// Static, so InitPage can fill it before any page exists; each constructed page binds to
		/// this same instance.
		/// </summary>
		public static QuizResultsSummaryViewModel ViewModel { get; set; } = new QuizResultsSummaryViewModel();

        #endregion

        #region Initializations

        public QuizResultsSummary ()
		{
			InitializeComponent ();

			On<iOS>().SetUseSafeArea(true);
			_instance = this;
			BindingContext = ViewModel;
		}

		static void FillAsPassedForTesting ( TestModel test , bool hasIncorrectAnswer )
		{
			// Works on ViewModel.Test, which InitPage has already set to the passed test, so both
			// refer to the same object.
			foreach ( var item in ViewModel.Test.Questions )
				item.UserAnswer = item.CorrectAnswer;

			if ( hasIncorrectAnswer )
			{
				ViewModel.Test.Questions.Last().UserAnswer = 10;
			}
		}

		internal static bool InitPage(TestModel test , bool isFillAllAsPassed = false , bool hasIncorrectAnswer = false)
		{
			try
			{
				ViewModel.Test = test;

				// Pre-filling runs before BuildSummary so the summary reflects the filled answers.
				if ( isFillAllAsPassed )
					FillAsPassedForTesting ( ViewModel.Test , hasIncorrectAnswer );

				ViewModel.BuildSummary ( test );
				return true;
			}
			catch (Exception ex)
			{
				App.Error(ex.Message);
				return false;
			}
		}

		#endregion

		#region Public methods

		void QuizAnswer_Tapped ( object sender , EventArgs e ) 
        {
            // The tapped element carries its answer row as binding context, which is handed to the
            // popup.
            var answer = ( sender as BindableObject ).BindingContext as QuizResultsSummaryViewModel.AnswerResult;
            PopupQuizAnswer.Show(answer);
        }
		void Done_Clicked ( object sender , EventArgs e ) => AppShell.GotoMain (); 
		/// <summary>
		/// Back navigation ends the same way as the Done button.
		/// </summary>
		public void Back () => Done_Clicked ( null , null );

		[ HandleExceptionsAlert ]
		public static void SendCertificate ( )
		{
			// Covers both InitPage never having run and it having been given a null test.
			if ( ViewModel?.Test == null )
			{
				Error();
				return;
			}
		}
		[ MethodImpl ( MethodImplOptions.AggressiveInlining ) ]
		static void Error ( ) => App.Error("Quiz not found. Can't send certificate.");

		#endregion

		#region Events

		void SendCerificateByMailLabel_Tapped ( object sender , EventArgs e )
		{
			App.Ask ( "Do you want to receive certificate to your email?" , () => SendCertificate () );
		}

		#endregion

		#region Interface implementation

		void IUIBridge.BlockContent ( )
		{
			// Marshalled to the main thread so callers on background threads can toggle the page.
			Device.BeginInvokeOnMainThread ( () =>
			{
				IsBusy = true;
				IsEnabled = false;
			} );
		}
		void IUIBridge.UnblockContent ( )
		{
			Device.BeginInvokeOnMainThread ( () =>
			{
				IsBusy = false;
				IsEnabled = true;
			} );
		}

		#endregion
	}
}
