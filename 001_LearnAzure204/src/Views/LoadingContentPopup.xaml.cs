using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace LearnAzure204.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingContentPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        static LoadingContentPopup _activePopup;

        public LoadingContentPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While a loading popup is already shown only its text changes, so paired Show calls
        /// never stack two of them.
        /// </summary>
        public static async Task Show(string text)
        {
            if (_activePopup != null)
            {
                _activePopup._text.Text = text;
                return;
            }

            _activePopup = new LoadingContentPopup();
            _activePopup._text.Text = text;
            await PopupNavigation.Instance.PushAsync(_activePopup);
        }

        /// <summary>
        /// Pops the loading popup only when it is the top one, so a popup shown over it (such as
        /// OfflinePopup) is left open.
        /// </summary>
        public static void Hide()
        {
            var popup = _activePopup;
            _activePopup = null;
            if (popup != null && PopupNavigation.Instance.PopupStack.LastOrDefault() == popup)
                PopupNavigation.Instance.PopAsync();
        }
    }
}
