/*
 * Shows one message in detail: it binds the page to a MessaggioVM, sends a read event when built,
 * and routes both the view model's back command and OnBackPressed to NavBack. The view model's
 * IsBusy flag stops overlapping back requests, and the scroll handler drives header fade, image
 * parallax and overscroll zoom.
 */
using Fendenia.Renderers;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using static Fendenia.Utils.FirebaseAnalyticsUtils;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotizieDettaglio : BaseContentPage
	{
		private const string TAG = nameof(NotizieDettaglio);

		private MessaggioVM currentBC;

		public NotizieDettaglio(MessaggioVM messaggio)
		{
			InitializeComponent();

			// The command is enabled only while IsBusy is false, the same flag NavBack sets during
			// the pop.
			messaggio.BackNavCmd = new AsyncCommand(
				this.NavBack,
				_ => !messaggio.IsBusy);

			this.currentBC = messaggio;
			this.BindingContext = messaggio;

			string className = this.GetType().Name;
			Tracker.SendMsgReadEvent(className, messaggio.MsgId);

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override void OnBackPressed()
		{
			this.NavBack().SafeFireAndForget();
		}

		private async Task NavBack()
		{
			if (currentBC.IsBusy)
				return;

			// Set before the await so a second request returns early; it is reset after the catch,
			// so a failed pop still allows navigation.
			currentBC.IsBusy = true;

			try
			{
				await Shell.Current.Navigation.PopAsync(false);
			}
			catch (Exception ex)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), ex.ToString());
			}

			currentBC.IsBusy = false;

		}

		private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			double firstBoundOp = 150;
			double sencondBoundOp = 220;

			double intervalScrollOp = sencondBoundOp - firstBoundOp;

			// The image moves up at a third of the scroll speed, e.g. ScrollY 300 gives -100.
			currentBC.ImgTranslationY = -1 * (e.ScrollY / 3);

			if (e.ScrollY > firstBoundOp)
			{
				currentBC.IsHeaderVisible = true;

				if (e.ScrollY < sencondBoundOp)
				{
					// Between 150 and 220 the fade is linear: ScrollY 185 gives (185-150)/70 =
					// 0.5, so both opacities are 0.5.
					double opacity = (e.ScrollY - firstBoundOp) / intervalScrollOp;
					currentBC.OpacityHead = opacity;
					currentBC.ReverseOpacity = 1 - opacity;
				}
				else
				{
					currentBC.OpacityHead = 1;
					currentBC.ReverseOpacity = 0;
				}
			}
			else
			{

				currentBC.ReverseOpacity = 1;
				currentBC.IsHeaderVisible = false;

				// Negative ScrollY enlarges the image: -50 gives scale 1 + 0.006*50 = 1.3.
				if (e.ScrollY < 0)
					notizia_image.Scale = 1 + (0.006 * (e.ScrollY * -1));

			}
		}
	}
}
