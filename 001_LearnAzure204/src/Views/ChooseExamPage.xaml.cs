using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    /// <summary>
    /// This build holds one exam, AZ-204, so choosing it only opens the main tabs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseExamPage : ContentPage
    {
        public ChooseExamPage()
        {
            InitializeComponent();
        }

        void Exam_Clicked(object sender, EventArgs e)
        {
            AppShell.GotoMain();
        }
    }
}
