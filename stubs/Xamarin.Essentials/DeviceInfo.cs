// Stand-in for the Xamarin.Essentials package (device calls; not served here): only the members this app calls.
using System;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom
    {
        Phone
    }

    public enum DeviceType
    {
        Virtual
    }

    /// <summary>
    /// Describes the device stand-in: a virtual phone whose platform is Xamarin.Forms' RuntimePlatform.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Name => "LearnAzure204 device";
        public static string Model => "Device stand-in";
        public static string Manufacturer => "LearnAzure204";
        public static string Platform => Xamarin.Forms.Device.RuntimePlatform;
        public static Version Version => new Version(1, 0);
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A 1080x1920 screen at density 3, i.e. a 360x640 viewport.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0";
    }
}
