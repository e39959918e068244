/*
 * Code-behind for a XAML loading view that only builds its compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicator : ContentView
    {
        public LoadingIndicator()
        {
            InitializeComponent();
        }
    }
}
