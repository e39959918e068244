// Stand-in for the Rg.Plugins.Popup package (not served here): only the members this app calls.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current screen while it is on PopupNavigation's stack.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; } = true;

        public MoveAnimation Animation { get; set; }
    }
}
