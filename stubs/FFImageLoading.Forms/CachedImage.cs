// Stand-in for the FFImageLoading.Forms package (not served here): only the members this app uses.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// A plain Image; the placeholder is kept as set, nothing is cached here.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }
    }
}
