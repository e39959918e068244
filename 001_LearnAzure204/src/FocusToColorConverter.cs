/*
 * Maps a bool to a color: text is white when true, black otherwise; background uses the hex color
 * when true, white otherwise. Conversion is one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LearnAzure204
{
	class FocusToColorConverter : IValueConverter
	{
		public bool IsText { get; set; }
		public bool IsBackground { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (IsText)
			{
				return (bool)value ? Color.White : Color.Black;
			}

			return (bool)value ? Color.FromHex("#5448C0") : Color.White;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
