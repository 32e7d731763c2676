// Stand-in for Xamarin.Essentials DeviceDisplay: the phone's screen (a 1080x2340 px,
// 420 dpi Android phone).
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.625);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        // Pixels.
        public double Width { get; }

        public double Height { get; }

        // Pixels per density-independent unit.
        public double Density { get; }
    }
}
