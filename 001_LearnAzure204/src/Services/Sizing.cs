/*
 * Each attached property reacts to a change by splitting its string on commas and turning every
 * part into points with ToPoints. Horizontal parts are measured against the screen width and
 * vertical parts against the screen height. Size writes WidthRequest and HeightRequest, and Margin
 * writes the view's Margin. The plain properties use a scale of 1, while the relative ones use the
 * current screen width divided by DesignWidth, read at the moment the value changes.
 */
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LearnAzure204.Services
{
    /// <summary>
    /// Attached sizes, usable in XAML and in Style setters. Size is "width, height" and Margin
    /// "left, top, right, bottom", each value in points or in percent of the screen ("100%, 50");
    /// -1 leaves a size unset. SizeRelative and MarginRelative take points of a 375-point-wide
    /// design and scale them to the screen width.
    /// </summary>
    public static class Sizing
    {
        private const double DesignWidth = 375;

        /// <summary>
        /// The pixel size divided by the density gives device-independent points, so 1080 pixels at
        /// density 3 is 360 points.
        /// </summary>
        public static double WidthInPoints => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        private static double HeightInPoints => DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;

        public static readonly BindableProperty SizeProperty = BindableProperty.CreateAttached("Size", typeof(string), typeof(Sizing), null,
            propertyChanged: (b, o, n) => ApplySize(b, (string)n, 1));

        public static readonly BindableProperty MarginProperty = BindableProperty.CreateAttached("Margin", typeof(string), typeof(Sizing), null,
            propertyChanged: (b, o, n) => ApplyMargin(b, (string)n, 1));

        /// <summary>
        /// On a 414-point-wide screen the scale is 414 / 375 ≈ 1.104, so "20, 40" becomes about
        /// 22.1 by 44.2.
        /// </summary>
        public static readonly BindableProperty SizeRelativeProperty = BindableProperty.CreateAttached("SizeRelative", typeof(string), typeof(Sizing), null,
            propertyChanged: (b, o, n) => ApplySize(b, (string)n, WidthInPoints / DesignWidth));

        public static readonly BindableProperty MarginRelativeProperty = BindableProperty.CreateAttached("MarginRelative", typeof(string), typeof(Sizing), null,
            propertyChanged: (b, o, n) => ApplyMargin(b, (string)n, WidthInPoints / DesignWidth));

        public static string GetSize(BindableObject view) => (string)view.GetValue(SizeProperty);
        public static void SetSize(BindableObject view, string value) => view.SetValue(SizeProperty, value);

        public static string GetMargin(BindableObject view) => (string)view.GetValue(MarginProperty);
        public static void SetMargin(BindableObject view, string value) => view.SetValue(MarginProperty, value);

        public static string GetSizeRelative(BindableObject view) => (string)view.GetValue(SizeRelativeProperty);
        public static void SetSizeRelative(BindableObject view, string value) => view.SetValue(SizeRelativeProperty, value);

        public static string GetMarginRelative(BindableObject view) => (string)view.GetValue(MarginRelativeProperty);
        public static void SetMarginRelative(BindableObject view, string value) => view.SetValue(MarginRelativeProperty, value);

        /// <summary>
        /// The value needs at least two comma-separated parts, and the bindable must be a
        /// VisualElement. Parts after the second are ignored.
        /// </summary>
        private static void ApplySize(BindableObject bindable, string value, double scale)
        {
            var parts = value.Split(',');
            var element = (VisualElement)bindable;
            element.WidthRequest = ToPoints(parts[0], WidthInPoints, scale);
            element.HeightRequest = ToPoints(parts[1], HeightInPoints, scale);
        }

        /// <summary>
        /// The value needs four parts, in Thickness order, and the bindable must be a View. The
        /// first and third parts are horizontal and use the width, and the second and fourth use
        /// the height.
        /// </summary>
        private static void ApplyMargin(BindableObject bindable, string value, double scale)
        {
            var parts = value.Split(',');
            ((View)bindable).Margin = new Thickness(
                ToPoints(parts[0], WidthInPoints, scale), ToPoints(parts[1], HeightInPoints, scale),
                ToPoints(parts[2], WidthInPoints, scale), ToPoints(parts[3], HeightInPoints, scale));
        }

        /// <summary>
        /// A percentage is a share of the screen dimension and ignores scale, so "50%" of an
        /// 812-point height is 406. A plain number is multiplied by scale, except -1, which stays
        /// -1 so the size remains unset.
        /// </summary>
        private static double ToPoints(string value, double screen, double scale)
        {
            value = value.Trim();
            // The invariant culture makes "12.5" parse the same way whatever the device's locale,
            // with a dot as the decimal separator.
            if (value.EndsWith("%"))
                return screen * double.Parse(value.TrimEnd('%'), CultureInfo.InvariantCulture) / 100;

            var points = double.Parse(value, CultureInfo.InvariantCulture);
            return points == -1 ? -1 : points * scale;
        }
    }
}
