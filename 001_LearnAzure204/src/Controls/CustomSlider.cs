/*
 * Slider whose track line color is a bindable property, set to either a light default or a
 * dark-theme color by SwitchToDarkTheme, which then asks the layout to measure the control again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LearnAzure204.Controls
{
    public class CustomSlider : Slider
    {

        public static readonly BindableProperty CornerRadiusTopLeftProperty = BindableProperty.Create("LineColor", typeof(bool), typeof(RoundedTabButton), true, BindingMode.TwoWay);
        /// <summary>
        /// The default equals DefaultLineColor, so a new slider starts with the light line color.
        /// </summary>
        public static readonly BindableProperty LineColorProperty = BindableProperty.Create("LineColor", typeof(Color), typeof(CustomSlider), Color.FromHex("#DFE4EA"), BindingMode.OneWay);

        public static Color DefaultLineColor = Color.FromHex("#DFE4EA");
        public static Color DarkThemeLineColor = Color.FromHex("#6B7587");


        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set
            {
                // Returns early on an equal color, so repeated theme switches raise no change
                // notification.
                if (LineColor == value)
                    return;
                SetValue(LineColorProperty, value);
                OnPropertyChanged();
            }
        }

        public void SwitchToDarkTheme(bool doSwitch = true)
		{
            if (doSwitch)
			{
                LineColor = DarkThemeLineColor;
			}
			else
			{
                LineColor = DefaultLineColor;
            }

            // Requests a fresh measure after the line color changes.
            InvalidateMeasure();
        }
    }
}
