/*
 * Adds four per-corner boolean flags to an image button, each stored in a bindable property so it
 * can be set from XAML, styles or bindings. Every flag defaults to true. The matching CLR
 * properties read and write through GetValue and SetValue. Their setters return early when the
 * value is unchanged, and otherwise store it and raise a change notification by name.
 */
namespace LearnAzure204.Controls
{
    using Xamarin.Forms;

    public class RoundedTabButton : ImageButton
    {
        /// <summary>
        /// The registered name must match the CLR property name for XAML and bindings to resolve
        /// it, and the last argument makes the default true, so every corner starts on.
        /// </summary>
        public static readonly BindableProperty CornerRadiusTopLeftProperty =
            BindableProperty.Create("CornerRadiusTopLeft", typeof(bool), typeof(RoundedTabButton), true);

        public static readonly BindableProperty CornerRadiusTopRightProperty =
            BindableProperty.Create("CornerRadiusTopRight", typeof(bool), typeof(RoundedTabButton), true);

        public static readonly BindableProperty CornerRadiusBottomLeftProperty =
            BindableProperty.Create("CornerRadiusBottomLeft", typeof(bool), typeof(RoundedTabButton), true);

        public static readonly BindableProperty CornerRadiusBottomRightProperty =
            BindableProperty.Create("CornerRadiusBottomRight", typeof(bool), typeof(RoundedTabButton), true);

        public bool CornerRadiusTopLeft
        {
            get => (bool)GetValue(CornerRadiusTopLeftProperty);
            // Bindings and styles write through SetValue directly, so this equality check and the
            // OnPropertyChanged call run only when code assigns the property.
            set
            {
                // Assigning true while the flag still holds its default of true returns here
                // without touching the store.
                if (CornerRadiusTopLeft == value)
                {
                    return;
                }
                SetValue(CornerRadiusTopLeftProperty, value);
                OnPropertyChanged(nameof(CornerRadiusTopLeft));
            }
        }

        public bool CornerRadiusTopRight
        {
            get => (bool)GetValue(CornerRadiusTopRightProperty);
            set
            {
                if (CornerRadiusTopRight == value)
                {
                    return;
                }

                SetValue(CornerRadiusTopRightProperty, value);
                OnPropertyChanged(nameof(CornerRadiusTopRight));
            }
        }

        public bool CornerRadiusBottomLeft
        {
            get => (bool)GetValue(CornerRadiusBottomLeftProperty);
            set
            {
                if (CornerRadiusBottomLeft == value)
                {
                    return;
                }

                SetValue(CornerRadiusBottomLeftProperty, value);
                OnPropertyChanged(nameof(CornerRadiusBottomLeft));
            }
        }

        public bool CornerRadiusBottomRight
        {
            get => (bool)GetValue(CornerRadiusBottomRightProperty);
            set
            {
                if (CornerRadiusBottomRight == value)
                {
                    return;
                }

                SetValue(CornerRadiusBottomRightProperty, value);
                OnPropertyChanged(nameof(CornerRadiusBottomRight));
            }
        }

    }
}
