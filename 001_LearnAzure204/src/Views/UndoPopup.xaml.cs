/*
 * A popup bound to a favourites view model. Show pushes a new instance that carries the model.
 * Undo closes the popup and then runs the model's UndoAction, while the close button only closes
 * it.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UndoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        LearnFavoritesTabViewModel _viewModel;

        public UndoPopup()
        {
            InitializeComponent();
        }

        public static void Show(LearnFavoritesTabViewModel viewModel)
        {
            var popup = new UndoPopup { _viewModel = viewModel, BindingContext = viewModel };
            PopupNavigation.Instance.PushAsync(popup);
        }

        void Close()
        {
            // Pops only when this popup is on top, so a popup shown above it is left in place.
            if (PopupNavigation.Instance.PopupStack.LastOrDefault() == this)
                PopupNavigation.Instance.PopAsync();
        }

        void UndoButton_Clicked(object sender, EventArgs e)
        {
            // The popup closes first, and the undo action runs afterwards.
            Close();
            _viewModel.UndoAction?.Invoke();
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
