/*
 * Runs a card carousel tutorial whose single button reads AppResources.Salta until the last card
 * and AppResources.Ok on it; pressing it sets the tutorial-shown preference and swaps the app's
 * main page for SelezioneComune.
 */
using System;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using PanCardView;
using PanCardView.EventArgs;
using Lottie.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    public partial class Tutorial : BaseContentPage
    {
        public Tutorial ()
        {
            InitializeComponent ();
            // Opens on the first card.
            this.carousel.SelectedIndex = 0;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        
        void GotoLocalize (object sender, EventArgs e)
        {
            PrefsHelper.SetTutorialScreenShown(true);

            // Replacing MainPage discards the tutorial page rather than pushing onto it.
            Xamarin.Forms.Application.Current.MainPage = new SelezioneComune(false);
        }

        void ItemAppearing (PanCardView.CardsView view, ItemAppearingEventArgs args)
        {
            // With 4 cards, indices 0–2 keep Salta and only index 3 shows Ok.
            if (view.SelectedIndex < view.ItemsCount-1) {
                btn_skip.Text = AppResources.Salta;

                return;
            }

            btn_skip.Text = AppResources.Ok;
        }
    }
}
