/*
 * Registers a renderer for every Xamarin.Forms SearchBar on Android. Once the native control
 * exists, it looks up the platform's search plate view and makes that view's background
 * transparent.
 */
using Android.Content;
using Android.Graphics;
using Fendenia.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(Fendenia.Droid.Renderers.ExtendedSearchBarRenderer))]
namespace Fendenia.Droid.Renderers
{
    public class ExtendedSearchBarRenderer : SearchBarRenderer
    {
        public ExtendedSearchBarRenderer(Context ctx) : base(ctx)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            // Elimina la linea inferiore della SearchBar
            if (Control != null)
            {
                // The framework id is resolved at run time from its "android:id/" resource name,
                // not taken from a compiled constant.
                int plateId = Resources.GetIdentifier("android:id/search_plate", null, null);
                Control.FindViewById(plateId).SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
