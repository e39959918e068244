// Stand-in for the Rg.Plugins.Popup package (not served here): only the members this app calls.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Holds the values the XAML sets; nothing is drawn here, so nothing animates.
    /// </summary>
    public class MoveAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}
