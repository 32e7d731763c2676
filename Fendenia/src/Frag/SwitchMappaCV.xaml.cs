/*
 * A Xamarin.Forms Grid that switches between two map tabs and also offers a settings button and a
 * current-location button. Tapping a tab button calls SwitchTab, which enables only the other
 * tab's button, raises SwitchTabRequested for the host page, then calls SetActive to move the
 * highlight and fade that tab's hint. A shared IsBusy flag makes tab switches, settings navigation
 * and location taps return early while another of them is still running.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fendenia.Renderers;
using Fendenia.Resx;
using Fendenia.Utils.Command;
using Fendenia.Views;
using System.Threading.Tasks;
using Fendenia.Utils.Localization;

namespace Fendenia.Frag
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SwitchMappaCV : Grid
	{
		private static Color imgColor = Color.FromHex("#596869");
		private static Color imgColorSel = Color.White;
		private static Color BtnBgColor = Color.Transparent;
        private static Color BtnBgColorSel = Color.FromHex("#596869");
        /// <summary>
        /// Each hint fade lasts 2000 ms, with SpringIn easing.
        /// </summary>
        private static readonly uint anim_duration = 2000;
        private static readonly Easing anim_easing = Easing.SpringIn;

        public SwitchMappaCV()
		{
			InitializeComponent();

			// Both tab taps go through SwitchTab; the canExecute predicate reads the shared IsBusy
			// flag.
			Raccolta_btn.GestureRecognizers.Add(new TapGestureRecognizer
			{
                Command = new Command((val) => { SwitchTab(MappeHome.TabMappeType.PUNTI_RACCOLTA); }, (_) => !IsBusy)
            });
			EconomiaCirc_btn.GestureRecognizers.Add(new TapGestureRecognizer
			{
                Command = new Command((val) => { SwitchTab(MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE); }, (_) => !IsBusy)
            });

			Raccolta_btn.BackgroundColor = Color.FromHex("#8CCCC5");
			Raccolta_btn_img.Effects.Clear();
			Raccolta_btn_img.Effects.Add(new TintImageEffect{ TintColor = imgColor });

			EconomiaCirc_btn.BackgroundColor = Color.Transparent;
			EconomiaCirc_btn_img.Effects.Clear();
			EconomiaCirc_btn_img.Effects.Add(new TintImageEffect { TintColor = imgColor });

			// This calls SetActive directly rather than SwitchTab, so building the control raises
			// no SwitchTabRequested and leaves both buttons enabled.
			SetActive(MappeHome.TabMappeType.PUNTI_RACCOLTA);
		}

		#region Switch Tab Events
		public class SwitchTabMappaEventArgs : EventArgs
		{
			public MappeHome.TabMappeType tab { get; set;}
		}

		public event EventHandler<SwitchTabMappaEventArgs> SwitchTabRequested;
		public event EventHandler<EventArgs> ZoomToCurrLocationRequested;


		public void SwitchTab(MappeHome.TabMappeType target)
		{
            if (IsBusy)
            {
				return;
            }
            IsBusy = true;
            // The button of the selected tab is disabled so it can't be tapped again. Any other
            // enum value leaves both buttons enabled.
            if (target == MappeHome.TabMappeType.PUNTI_RACCOLTA)
			{
				Raccolta_btn.IsEnabled = false;
				EconomiaCirc_btn.IsEnabled = true;
            }
            else if (target == MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE)
			{
                Raccolta_btn.IsEnabled = true;
                EconomiaCirc_btn.IsEnabled = false;
			}
			else
            {
                Raccolta_btn.IsEnabled = true;
                EconomiaCirc_btn.IsEnabled = true;
            }

			SwitchTabMappaEventArgs e = new SwitchTabMappaEventArgs();
			e.tab = target;
			// Handlers run before SetActive, so during the event the old tab is still highlighted.
			SwitchTabRequested?.Invoke(this, e);
			SetActive(target);
            IsBusy = false;
        }

		/// <summary>
		/// These hold the highlighted button and its image so the next SetActive can restore them.
		/// They are null only before the constructor's first SetActive call.
		/// </summary>
		Grid currSelBox = null;
		Image currSelImage = null;
		private void SetActive(MappeHome.TabMappeType selTabType)
		{
			// Remove old highlight
			if (currSelBox != null) 
			{
				currSelBox.SetValue(AutomationProperties.HelpTextProperty, AppResources.PremiPerCambiareScheda);
				currSelBox.BackgroundColor = BtnBgColor;
				currSelImage.Effects.Clear();
				currSelImage.Effects.Add(new TintImageEffect { TintColor = imgColor });
			}
			
			//Set new highlight
			switch (selTabType)
			{
				case MappeHome.TabMappeType.PUNTI_RACCOLTA:
					currSelBox = Raccolta_btn;
					currSelImage = Raccolta_btn_img;
					ShowPuntiRaccoltaHint();
					break;
				case MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE:
					currSelBox = EconomiaCirc_btn;
					currSelImage = EconomiaCirc_btn_img;
					ShowGreenEconomyHint();
					break;
			}
			currSelBox.SetValue(AutomationProperties.HelpTextProperty, AppResources.SchedaAttiva);
			currSelBox.BackgroundColor = BtnBgColorSel;
			currSelImage.Effects.Clear();
			currSelImage.Effects.Add(new TintImageEffect { TintColor = imgColorSel });
        }
		#endregion

		#region User action
		private bool isBusy = false;
		private bool IsBusy
		{
			get
			{
				return isBusy;
			}
			set
			{
                isBusy = value;
            }
		}

		void ImpostazioniTapped(object sender, EventArgs e)
		{
            if (IsBusy)
            {
                return;
            }
            // The navigation is not awaited. VaiImpostazioni keeps IsBusy true until PushAsync
            // completes, which blocks tab switches and location taps in the meantime.
            VaiImpostazioni().SafeFireAndForget();
		}

		async Task VaiImpostazioni()
		{
			IsBusy = true;
			ImpostazioniHome page = new ImpostazioniHome();
			Shell.SetTabBarIsVisible(page, false);
            await Shell.Current.Navigation.PushAsync(page);
			IsBusy = false;
        }

		/// <summary>
		/// The location frame is hidden and disabled together. CurrLocTapped also checks IsEnabled.
		/// </summary>
		public void EnableCurrLocation(bool enable)
		{
			CurrLocFrame.IsEnabled = enable;
			CurrLocFrame.IsVisible = enable;
		}

		void CurrLocTapped(object sender, EventArgs e)
		{
            if (IsBusy || !CurrLocFrame.IsEnabled)
            {
                return;
            }
            IsBusy = true;
			ZoomToCurrLocationRequested?.Invoke(this, EventArgs.Empty);
			IsBusy = false;
        }

		void ShowPuntiRaccoltaHint()
		{
            AnimateOpacity(raccolta_hint, raccolta_tri, nameof(ShowPuntiRaccoltaHint));
        }

		void ShowGreenEconomyHint()
		{
            AnimateOpacity(green_hint, green_tri, nameof(ShowGreenEconomyHint));
        }

		/// <summary>
		/// This fades the hint frame and its triangle image together from opacity 1 to 0. At 16 ms
		/// per tick over 2000 ms that is about 125 steps. The animation is committed under the
		/// caller's name with this control as owner, so a new commit under the same name replaces a
		/// fade that is still running.
		/// </summary>
		void AnimateOpacity(Frame el_hint, Image el_tri, String fun)
		{
            Animation fadeOutAnimation = new Animation(
                (v) =>
                {
					el_hint.Opacity = el_tri.Opacity = v;
                },
                start: 1,
                end: 0,
                easing: anim_easing
            );

            fadeOutAnimation.Commit(
                owner: this,
                name: fun,
                rate: 16, // 60 fps
                length: anim_duration,
                easing: null, // already set in Animation constructor
                finished: null // no finished action
            );
        }
        #endregion
    }
}
