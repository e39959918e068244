/*
 * Lists test categories through one shared view model, starts a test for a tapped category, and
 * refreshes every category once a test completes.
 */
namespace LearnAzure204.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using LearnAzure204;
    using LearnAzure204.Views;
    using LearnAzure204.Models;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class TestsMainView : ContentView {
        
        /// <summary>
        /// Static, so each constructed view binds to this same model and its state.
        /// </summary>
        public static TestsMainTabViewModel ViewModel { get; } = new TestsMainTabViewModel();
        
        public static TestsMainView Instance;
        
        public TestsMainView() {
            this.InitializeComponent();
            BindingContext = ViewModel;
            // Holds the most recently constructed view.
            Instance = this;
        }
        
        public static void InitView() {
            ViewModel.Init();
        }
        
        private void Category_Tapped(object sender, System.EventArgs e) {
            // The tapped item's binding context is its category, passed to the start page before
            // navigating there.
            StartTestPage.InitPage((sender as BindableObject).BindingContext as Category);
            AppShell.Goto<StartTestPage>(null);
        }
        
        internal static void OnTestComplete(Category testCategory) {
            // Notifies each category in each section.
            foreach (var section in ViewModel.Sections) {
                foreach (var category in section.Categories) {
                    category.RaiseTestPassed();
                }
            }
        }
    }
}
