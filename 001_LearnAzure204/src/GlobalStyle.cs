/*
 * Reads the app-wide "MainColor" resource as a Color on each access.
 */
using Xamarin.Forms;

namespace LearnAzure204
{
	public static class GlobalStyle
	{
		public static Color MainColor => (Color)Application.Current.Resources["MainColor"];
	}
}
