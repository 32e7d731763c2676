using System;
using Android.Content;
using Android.Graphics;
using Android.Views.InputMethods;
using Fendenia.Utils;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.UiUtils))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Android side of IUiUtils, plus the bitmap helpers the notifications use.
    /// </summary>
    public class UiUtils : IUiUtils
    {
        public void HideKeyboard()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var focused = activity?.CurrentFocus;
            if (focused == null)
                return;

            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            imm?.HideSoftInputFromWindow(focused.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// The default back behaviour of the activity (the task goes to the background).
        /// </summary>
        public void SendAppToBackground()
        {
            MainActivity.Instance?.SendAppToBackground();
        }

        /// <summary>
        /// A square bitmap as big as the larger side of the source: a filled circle of the ARGB
        /// color with the source drawn centred on it.
        /// </summary>
        public static Bitmap FillBitmapBackgroundCircle(Bitmap bitmap, int color)
        {
            int size = Math.Max(bitmap.Width, bitmap.Height);
            var result = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);

            using (var canvas = new Canvas(result))
            {
                var paint = new Paint(PaintFlags.AntiAlias);
                paint.Color = new Color(color);
                canvas.DrawCircle(size / 2f, size / 2f, size / 2f, paint);
                canvas.DrawBitmap(bitmap, (size - bitmap.Width) / 2f, (size - bitmap.Height) / 2f, null);
            }

            return result;
        }

        /// <summary>
        /// Pixels per dp of the screen.
        /// </summary>
        public static float GetDeviceDensityMultiplier(Context context)
        {
            return context.Resources.DisplayMetrics.Density;
        }
    }
}
