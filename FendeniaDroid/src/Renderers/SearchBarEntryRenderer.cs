/*
 * Renderer for SearchBarEntry that removes the native EditText background, which drops its default
 * underline. It zeroes the margins and gives both the control and the renderer view 10 pixels of
 * padding on each side. DpToPixels converts density-independent units to pixels through the
 * display metrics.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Fendenia.Renderers.SearchBarEntry), typeof(Fendenia.Droid.Renderers.SearchBarEntryRenderer))]
namespace Fendenia.Droid.Renderers
{
    class SearchBarEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        public SearchBarEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(
            Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.Background = null;
                // The margin params are copied from the control's current layout params, and the
                // same object is assigned to both the renderer and the control.
                ViewGroup.MarginLayoutParams lp =
                    new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                lp.SetMargins(0, 0, 0, 0);
                LayoutParameters = lp;
                Control.LayoutParameters = lp;
                // These values are raw pixels, not dp: on a 3x-density screen 10 px is about 3.3
                // dp, while DpToPixels(context, 10) would return 30.
                Control.SetPadding(10, 10, 10, 10);
                SetPadding(10, 10, 10, 10);
            }
        }

        /// <summary>
        /// Example: with a display density of 2.0, 8 dp returns 16 pixels.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            var metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
