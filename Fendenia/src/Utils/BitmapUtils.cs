/*
 * Builds map marker bitmaps for Xamarin.Forms.GoogleMaps. It also resizes image bytes through a
 * platform IImageResizer, which is resolved from DependencyService on first use and kept in a
 * static field.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Fendenia.Utils
{
    public class BitmapUtils
    {
        private const string TAG = "BitmapUtils";

        private static IImageResizer _resizer = null;

        public static BitmapDescriptor GetBitmapDescriptorFromByteArray(Byte[] data)
        {
            return BitmapDescriptorFactory.FromStream(new MemoryStream(data));
        }

        public static BitmapDescriptor GetBitmapDescriptor(string bundleName)
        {
			BitmapDescriptor BMDescriptor;
			// iOS uses the bundle name unchanged. Other platforms first try a density-suffixed
			// PNG: "pin" at density 3.0 tries "pin_xxhdpi.png". Only when the factory returns null
			// do they fall back to "pin.png".
			if (Device.RuntimePlatform == "iOS")
			{
				BMDescriptor = BitmapDescriptorFactory.FromBundle(bundleName);
				return BMDescriptor;
			}

			string deviceDensitystr = ScreenUtils.DeviceDensityStr;

            BMDescriptor = BitmapDescriptorFactory.FromBundle(bundleName + "_" + deviceDensitystr + ".png");

            if(BMDescriptor != null)
            {
                return BMDescriptor;
            }

            BMDescriptor = BitmapDescriptorFactory.FromBundle(bundleName + ".png");

            return BMDescriptor;
        }

        public static Byte[] ResizeImage(Byte[] imageData, float width, float height)
        {
            if (_resizer == null)
            {
                _resizer = DependencyService.Get<IImageResizer>();
            }

            // If no IImageResizer is registered, _resizer stays null and this call throws
            // NullReferenceException.
            return _resizer.ResizeImage(imageData, width, height);
        }

        public static Byte[] ScaleImage(Byte[] imageData, double ratio)
        {
            if (_resizer == null)
            {
                _resizer = DependencyService.Get<IImageResizer>();
            }

            return _resizer.ResizeImage(imageData, ratio);
        }
    }

}
