/*
 * Shows one category through a single static view model shared by every instance of this page, so
 * InitPage changes what any instance displays. Tapping an article shows its title and number in an
 * alert, and the close button goes back to the main page.
 */
using FFImageLoading.Forms;
using LearnAzure204.Models;
using MethodBoundaryAspect.Fody.Attributes;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CategoryPage : ContentPage
	{
        public static CategoryPageViewModel ViewModel { get; set; } = new CategoryPageViewModel();

        public CategoryPage()
		{
			InitializeComponent();
            BindingContext = ViewModel;

        }

        [HandleExceptions]
        public static void InitPage(Category category)
        {
            ViewModel.Title = category.Title;
            // If GetSection returns null, SectionTitle is set to null.
            ViewModel.SectionTitle = category.GetSection()?.Title;
            ViewModel.CategoryModel = category;
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain();
        }

        [HandleExceptions]
        private void Article_Tapped(object sender, EventArgs e)
        {
            // The tapped element's BindingContext is expected to be the Article.
            App.Alert(((sender as BindableObject).BindingContext as Article).TitleAndNumber, 
                      "Information", "OK");
        }
    }
}
