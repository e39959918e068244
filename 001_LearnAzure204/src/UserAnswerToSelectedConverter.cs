/*
 * Converts a boolean answer-selected flag to a highlight colour: true gives a blue hex colour,
 * false gives dark grey, and converting back yields null.
 */
using System;
using Xamarin.Forms;

namespace LearnAzure204
{
    class UserAnswerToSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Color.FromHex("#5694AE") : Color.DarkGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
