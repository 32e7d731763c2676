/*
 * Exposes display metrics from Xamarin.Essentials: raw pixels and density, plus sizes in
 * device-independent units and an Android density bucket name. The last three are computed once
 * and cached in static fields.
 */
using Xamarin.Essentials;

namespace Fendenia.Utils
{
    public class ScreenUtils
    {
        static double _deviceWidth = 0;
        static double _deviceHeight = 0;
        static string _deviceDensityStr = "";

        public static double DeviceDensity { get { return DeviceDisplay.MainDisplayInfo.Density; } }
        public static double DeviceWidthPx { get { return DeviceDisplay.MainDisplayInfo.Width; } }
        public static double DeviceHeightPx { get { return DeviceDisplay.MainDisplayInfo.Height; } }

        public static double DeviceWidth
        {
            get
            {

                // Zero means not yet computed. For example, 1080 px at density 2.625 gives about
                // 411.4. Once cached, later changes to the display info are not reflected.
                if (_deviceWidth == 0)
                {
                    _deviceWidth = DeviceWidthPx / DeviceDensity;
                }

                return _deviceWidth;

            }
        }

        public static double DeviceHeight
        {
            get
            {

                if (_deviceHeight == 0)
                {
                    _deviceHeight = DeviceHeightPx / DeviceDensity;
                }

                return _deviceHeight;

            }
        }

        public static string DeviceDensityStr
        {
            get
            {
                if(string.IsNullOrWhiteSpace(_deviceDensityStr))
                {
                    _deviceDensityStr = GetDeviceDensityStr();
                }

                return _deviceDensityStr;

            }
        }

        private static string GetDeviceDensityStr()
        {
            var density = DeviceDensity;

            // Thresholds are checked from highest down, so 2.625 falls in xhdpi and anything below
            // 1.5 gives mdpi.
            if (density >= 4.0)
            {
                return "xxxhdpi";
            }

            if (density >= 3.0)
            {
                return "xxhdpi";
            }

            if (density >= 2.0)
            {
                return "xhdpi";
            }

            if (density >= 1.5)
            {
                return "hdpi";
            }

            return "mdpi";
        }
    }
}
