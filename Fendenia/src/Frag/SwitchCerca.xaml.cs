/*
 * A four-button tab strip that raises SwitchTabRequested and highlights the chosen tab. A tap runs
 * SwitchTab, which checks the IsBusy guard, sets which buttons are enabled, fires the event and
 * then calls SetActive. SetActive resets the previous selection, stores the new one in the currSel
 * fields and starts that tab's hint fade through AnimateOpacity. The buttons array is indexed by
 * the enum's integer value, so the tab values are expected to match their slots.
 */
using Fendenia.Renderers;
using Fendenia.Resx;
using Fendenia.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Fendenia.Views.CercaHome;

namespace Fendenia.Frag
{
	public partial class SwitchCerca : Grid
	{
		/// <summary>
		/// Raised before the highlight changes, with args.tab set to the requested tab.
		/// </summary>
		public event EventHandler<SwitchTabEventArgs> SwitchTabRequested;

		/// <summary>
		/// Tint for images of unselected tabs; imgColorSel below marks the selected one.
		/// </summary>
		static Color imgColor = Color.FromHex("#bfbfbf");
		static Color imgColorSel = Color.FromHex("#596869");

        /// <summary>
        /// Length of the hint fade in milliseconds.
        /// </summary>
        static readonly uint anim_duration = 2000;
        static readonly Easing anim_easing = Easing.SpringIn;

        public SwitchCerca ()
		{
			InitializeComponent ();

			// The command's CanExecute reads IsBusy, and SwitchTab checks the flag again itself.
			Barcode_btn.GestureRecognizers.Add(new TapGestureRecognizer { 
				Command = new Command((val) => {SwitchTab(TabPageType.BARCODE);}, _ => !IsBusy)
			});
			Testo_btn.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command((val) => { SwitchTab(TabPageType.TESTO); }, _ => !IsBusy)
			});
			Simboli_btn.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command((val) => { SwitchTab(TabPageType.SIMBOLI); }, _ => !IsBusy)
			});
			Monocolo_btn.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command((val) => { SwitchTab(TabPageType.MONOCOLO); }, _ => !IsBusy)
			});

			// Slot 0 is null, so for example TESTO's integer value indexes Testo_btn directly;
			// loops start at 1.
			buttons = new Grid[] {
				null,
				Barcode_btn,
				Testo_btn,
				Simboli_btn,
				Monocolo_btn
			};

			// Every tab starts unselected, so the SetActive call below begins from a uniform
			// state. currSelBox is still null then, so its reset branch is skipped.
			Barcode_btn_bg.Opacity = 0;
			Barcode_btn_img.Effects.Clear();
			Barcode_btn_img.Effects.Add(new TintImageEffect { TintColor = imgColor });
            Testo_btn_bg.Opacity = 0;
			Testo_btn_img.Effects.Clear();
			Testo_btn_img.Effects.Add(new TintImageEffect { TintColor = imgColor });
            Simboli_btn_bg.Opacity = 0;
			Simboli_btn_img.Effects.Clear();
			Simboli_btn_img.Effects.Add(new TintImageEffect { TintColor = imgColor });
            Monocolo_btn_bg.Opacity = 0;
			Monocolo_btn_img.Effects.Clear();
			Monocolo_btn_img.Effects.Add(new TintImageEffect { TintColor = imgColor });

			SetActive(TabPageType.BARCODE);
		}

		/// <summary>
		/// Applies the same enable rule as SwitchTab without firing the event or changing the
		/// highlight. NONE enables all four buttons. Any other tab disables only its own button, so
		/// the active tab can't be tapped again.
		/// </summary>
		public void SwitchButtonsEnbale(TabPageType target)
		{
			if (target == TabPageType.NONE)
			{
				for (int i = 1; i <= ((int)TabPageType.MONOCOLO); i++)
				{
					this.buttons[i].IsEnabled = true;
				}
			}
			else
			{
				for (int i = 1; i <= ((int)TabPageType.MONOCOLO); i++)
				{
					if ( i == (int)target)
					{
						this.buttons[i].IsEnabled = false;
					}
					else
					{
						this.buttons[i].IsEnabled = true;
					}
				}
			}
		}


		void SwitchTab(TabPageType target)
		{
			// The flag is cleared synchronously at the end, so it only blocks a reentrant call
			// made from an event handler.
			if (IsBusy)
				return;
			IsBusy = true;

			if (target == TabPageType.NONE)
			{
				for (int i = 0; i <= ((int)TabPageType.MONOCOLO); i++)
				{
					this.buttons[i].IsEnabled = true;
				}
			}
			else
			{
				for (int i = 1; i <= ((int)TabPageType.MONOCOLO); i++)
				{
					if (i == (int)target)
					{
						this.buttons[i].IsEnabled = false;
					}
					else
					{
						this.buttons[i].IsEnabled = true;
					}
				}
			}

			SwitchTabEventArgs args = new SwitchTabEventArgs();
			args.tab = target;

			SwitchTabRequested?.Invoke(this, args);
			// Runs after the handlers, so they see the old selection still highlighted.
			SetActive(target);
			IsBusy = false;
		}

		/// <summary>
		/// Selection is tracked through the three currSel fields, which are used to undo the
		/// highlight on the next call.
		/// </summary>
		public void SetActive(TabPageType selTabType)
		{
			// Restores the previous tab's help text, hides its background and sets its image back
			// to the unselected tint.
			if(currSelBox != null)
			{
				currSel.SetValue(AutomationProperties.HelpTextProperty, AppResources.PremiPerCambiareScheda);
				currSelBox.Opacity = 0;
				currSelImage.Effects.Clear();
				currSelImage.Effects.Add(new TintImageEffect { TintColor = imgColor });
			}
			switch (selTabType)
			{
				case TabPageType.BARCODE:
					currSel = Barcode_btn;
					currSelBox = Barcode_btn_bg;
					currSelImage = Barcode_btn_img;

					ShowBarcodeHint();
					break;

				case TabPageType.TESTO:
					currSel = Testo_btn;
					currSelBox = Testo_btn_bg;
					currSelImage = Testo_btn_img;

					ShowCercaHint();
					break;

				case TabPageType.SIMBOLI:
					currSel = Simboli_btn;
					currSelBox = Simboli_btn_bg;
					currSelImage = Simboli_btn_img;

					ShowSimboloHint();
					break;

				case TabPageType.MONOCOLO:
					currSel = Monocolo_btn;
					currSelBox = Monocolo_btn_bg;
					currSelImage = Monocolo_btn_img;

					ShowMonocoloHint();
					break;

				// Leaves the currSel fields unchanged, so the lines below highlight again the tab
				// that was just reset.
				default:
					break;
			}

			// Marks the new selection for accessibility, shows its background and applies the
			// selected tint.
			currSel.SetValue(AutomationProperties.HelpTextProperty, AppResources.SchedaAttiva);
			currSelBox.Opacity = 1;
			currSelImage.Effects.Clear();
			currSelImage.Effects.Add(new TintImageEffect { TintColor = imgColorSel });
		}

		private Grid currSel;
		private BoxView currSelBox;
		private Image currSelImage;

		bool isBusy;

		bool IsBusy { 
			get { 
				return isBusy;
			} 
			set {
				isBusy = value; 
			}
		}

		private Grid[] buttons;

        void ShowBarcodeHint()
        {
            AnimateOpacity(barcode_hint, barcode_tri, "ShowBarcodeHint");
        }

        void ShowCercaHint()
        {
            AnimateOpacity(cerca_hint, cerca_tri, "ShowCercaHint");
        }
        
        void ShowSimboloHint()
        {
            AnimateOpacity(simbolo_hint, simbolo_tri, "ShowSimboloHint");
        }

        void ShowMonocoloHint()
        {
            AnimateOpacity(monocolo_hint, monocolo_tri, "ShowMonocoloHint");
        }

        /// <summary>
        /// Fades the hint frame and its triangle together from opacity 1 to 0. Only the given hint
        /// gets a white background, and the other three are made transparent. The fun name
        /// identifies the animation on this view.
        /// </summary>
        void AnimateOpacity(Frame el_hint, Image el_tri, string fun)
        {
            Animation anim = new Animation(v => el_hint.Opacity = el_tri.Opacity = v, 1, 0, anim_easing);

            if (el_hint == barcode_hint)
            {
                cerca_hint.BackgroundColor = Color.Transparent;
                simbolo_hint.BackgroundColor = Color.Transparent;
                monocolo_hint.BackgroundColor = Color.Transparent;
            }
            else if (el_hint == cerca_hint)
            {
                barcode_hint.BackgroundColor = Color.Transparent;
                simbolo_hint.BackgroundColor = Color.Transparent;
                monocolo_hint.BackgroundColor = Color.Transparent;
            }
            else if (el_hint == simbolo_hint)
            {
                barcode_hint.BackgroundColor = Color.Transparent;
                cerca_hint.BackgroundColor = Color.Transparent;
                monocolo_hint.BackgroundColor = Color.Transparent;
            }
            else if (el_hint == monocolo_hint)
            {
                barcode_hint.BackgroundColor = Color.Transparent;
                cerca_hint.BackgroundColor = Color.Transparent;
                simbolo_hint.BackgroundColor = Color.Transparent;
            }
            el_hint.BackgroundColor = Color.White;

            // Uses 16 ms frames over anim_duration. When the animation ends, AnimateEnd clears the
            // white background.
            anim.Commit(this, fun, 16, anim_duration, null, (v, c) => AnimateEnd(el_hint));
        }

        void AnimateEnd(Frame el_hint)
        {
            el_hint.BackgroundColor = Color.Transparent;
        }
    }
}
