/*
 * Shows the shared AdmobControl on Android as a native smart-banner AdView. It loads one ad for
 * the element's unit id and sets the element's height to the banner height chosen for the screen.
 */
using Android.Content;
using Android.Gms.Ads;
using Fendenia.Components;
using Fendenia.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
[assembly: Xamarin.Forms.ExportRenderer(typeof(AdmobControl), typeof(AdMobRenderer))]
namespace Fendenia.Droid.Renderers
{
	public class AdMobRenderer : ViewRenderer<AdmobControl, AdView>
	{
		public AdMobRenderer(Context context) : base(context)
		{
		}

		int GetSmartBannerDpHeight()
		{
			// Converts the pixel height to dp. For example, 1920 px at density 3 gives 640 dp, so
			// 50 is returned.
			float screenHeightDp = this.Resources.DisplayMetrics.HeightPixels / this.Resources.DisplayMetrics.Density;

			if (screenHeightDp <= 400)
			{
				return 32;
			}
			else if (screenHeightDp <= 720)
			{
				return 50;
			}
			else
			{
				return 90;
			}
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AdmobControl> args)
		{
			base.OnElementChanged(args);
			// Control is null only before a native view has been set, so the ad view is built and
			// loaded once.
			if (Control == null)
			{
				var adView = new AdView(Context);
				adView.AdSize = AdSize.SmartBanner;
				adView.AdUnitId = Element.AdUnitId;
				var adParams = new AdRequest.Builder();
				adView.LoadAd(adParams.Build());
				// Reserves layout height in the shared layout for the smart banner's dp height.
				args.NewElement.HeightRequest = GetSmartBannerDpHeight();
				SetNativeControl(adView);
			}
		}
	}
}
