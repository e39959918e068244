using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LearnAzure204
{
    public static class Utils
    {
        /// <summary>
        /// An iPhone X or later is the iPhone whose long side is at least 812 points.
        /// </summary>
        public static bool IsIPhoneXorLater()
        {
            var display = DeviceDisplay.MainDisplayInfo;
            return Device.RuntimePlatform == Device.iOS && DeviceInfo.Idiom == DeviceIdiom.Phone
                && Math.Max(display.Width, display.Height) / display.Density >= 812;
        }

        /// <summary>
        /// For example "14 December 2026".
        /// </summary>
        public static string GetReadbleDate(DateTime date)
        {
            return date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
        }

        public static int GetSafeInt(string value, int defaultValue)
        {
            return int.TryParse(value, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// Null when the text is not a date.
        /// </summary>
        public static DateTime? GetSafeDate(string value)
        {
            return DateTime.TryParse(value, out var result) ? result : (DateTime?)null;
        }
    }
}
