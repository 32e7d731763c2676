/*
 * Platform effect registered under group "Fendenia" with the name "TintImageEffect". On attach, it
 * finds the matching shared effect on the element and, if the native control is an ImageView,
 * applies a SrcIn PorterDuff filter in the effect's color. That recolors every opaque pixel while
 * keeping transparency. Detaching does nothing.
 */
using System;
using System.Linq;
using Android.Graphics;
using Fendenia.Utils;
using Xamarin.Forms.Platform.Android;
using static Fendenia.Utils.Logger;

[assembly: Xamarin.Forms.ResolutionGroupName("Fendenia")]
[assembly: Xamarin.Forms.ExportEffect(typeof(Fendenia.Droid.Renderers.TintImageEffect), "TintImageEffect")]
namespace Fendenia.Droid.Renderers
{
    public class TintImageEffect : PlatformEffect
    {
        private const string TAG = "TintImageEffect";
        protected override void OnAttached()
        {
            try
            {
                var effect = (Fendenia.Renderers.TintImageEffect)Element.Effects.FirstOrDefault(e => e is Fendenia.Renderers.TintImageEffect);
                if (effect == null || !(Control is Android.Widget.ImageView icon))
                    return;

                var filter = new PorterDuffColorFilter(effect.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                icon?.SetColorFilter(filter);
            }
            catch (Java.Lang.Exception ex)
            {
                Logger.Log(LogSeverity.ERROR, TAG, "OnAttached", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        protected override void OnDetached()
        { }
    }
}
