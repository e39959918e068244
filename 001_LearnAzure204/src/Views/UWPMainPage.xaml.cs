/*
 * A tabbed page loaded from XAML that watches for the selected tab to change.
 */
using LearnAzure204.ViewModels;
using LearnAzure204.Views.Startup;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
	[DesignTimeVisible(false)]
	public partial class UWPMainPage : TabbedPage
	{
		public UWPMainPage()
		{
			InitializeComponent();
			// Attached once, after the tabs are loaded.
			this.CurrentPageChanged += UWPMainPage_CurrentPageChanged;
		}


		private void UWPMainPage_CurrentPageChanged(object sender, EventArgs e)
		{
			// Runs only when the selected tab is not the first child, and reads Children[1], which
			// needs at least two tabs.
			if (Children[0] != CurrentPage)
            {
				var unusedPage = Children[1];
				var curEle = CurrentPage;
            }
		}
	}
}
