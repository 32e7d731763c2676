/*
 * Draws a green header bar with two pill buttons that switch between the notices and news tabs, a
 * spacer, and a settings image button. A tap on a tab first restyles both buttons and then raises
 * MessaggiTabRequested, so the page can swap its content. The page can also call SetActive to
 * restyle the buttons without raising the event. The settings button's command comes from the
 * BindingContext.
 */
using System;
using Fendenia.Resx;
using Xamarin.Forms;
using static Fendenia.Views.MessaggiHome;

namespace Fendenia.Frag
{
    /// <summary>
    /// Header of the messages page: notices/news switch and the settings button (bound to the
    /// page's VaiImpostazioni command).
    /// </summary>
    public class MessaggiHeaderCV : ContentView
    {
        private static readonly Color verde = Color.FromHex("#61AD8A");

        /// <summary>
        /// Raised only from a tab tap, after the buttons are restyled, and carries the tapped tab.
        /// Calls to SetActive from the constructor or the page never raise it.
        /// </summary>
        public event EventHandler<MessaggiTabEventArgs> MessaggiTabRequested;

        private readonly Button avvisi;
        private readonly Button notizie;

        public MessaggiHeaderCV()
        {
            avvisi = new Button { Text = AppResources.AvvisiTit, CornerRadius = 18, HeightRequest = 36 };
            notizie = new Button { Text = AppResources.NotizieTit, CornerRadius = 18, HeightRequest = 36 };
            avvisi.Clicked += (s, e) => Request(TabPageType.AVVISI);
            notizie.Clicked += (s, e) => Request(TabPageType.NOTIZIE);

            var settings = new ImageButton { Source = "impostazioni", BackgroundColor = Color.Transparent, WidthRequest = 36, HeightRequest = 36 };
            settings.SetBinding(ImageButton.CommandProperty, "VaiImpostazioni");
            // The button shows only an image, so this sets the name that screen readers announce
            // for it.
            AutomationProperties.SetName(settings, AppResources.ImpostazioniTit);

            BackgroundColor = verde;
            Padding = new Thickness(10, 12);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { avvisi, notizie, new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand }, settings }
            };
            // Starts with notices highlighted. A page that opens on news must call SetActive
            // itself to keep the header in step with its content.
            SetActive(TabPageType.AVVISI);
        }

        public void SetActive(TabPageType tab)
        {
            Style(avvisi, tab == TabPageType.AVVISI);
            Style(notizie, tab == TabPageType.NOTIZIE);
        }

        /// <summary>
        /// The active tab inverts the colours to a white background with green text. An inactive
        /// tab has a green background with white text, the same green as the bar.
        /// </summary>
        private static void Style(Button button, bool active)
        {
            button.BackgroundColor = active ? Color.White : verde;
            button.TextColor = active ? verde : Color.White;
        }

        private void Request(TabPageType tab)
        {
            SetActive(tab);
            // The null-conditional skips the event when no one has subscribed. The tab is restyled
            // either way.
            MessaggiTabRequested?.Invoke(this, new MessaggiTabEventArgs { tab = tab });
        }
    }
}
