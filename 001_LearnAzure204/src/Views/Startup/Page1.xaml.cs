/*
 * A content page compiled from XAML that loads its markup when constructed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views.Startup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page1 : ContentPage
	{
		public Page1()
		{
			// Builds the controls declared in the XAML.
			InitializeComponent();
		}

		private void RecurlyTest()
        {
		}

		private void TestButton_Clicked(object sender, EventArgs e)
		{

		}
	}
}
