/*
 * Builds a pill-shaped filter button in code. Every visible part is bound to the BindingContext:
 * an icon in a round frame, a label, and an outer frame whose tap runs a command. Nothing is set
 * directly, so the view shows data only after a context with these properties is assigned, for
 * example by a list item template.
 */
using Xamarin.Forms;

namespace Fendenia.Frag
{
    /// <summary>
    /// A map filter button (item MapsFilterVM): bin colour and icon, name, selection colours;
    /// a tap runs the item's TapCmd with the item as parameter.
    /// </summary>
    public class FiltroBtnCV : ContentView
    {
        public FiltroBtnCV()
        {
            var icon = new Image { WidthRequest = 30, HeightRequest = 30 };
            icon.SetBinding(Image.SourceProperty, "IconStream");
            // Padding of 4 around a 30-point icon gives about 38 points, and CornerRadius 19 is
            // half of that, so the icon backdrop is drawn as a circle.
            var iconFrame = new Frame { Padding = 4, CornerRadius = 19, HasShadow = false, Content = icon };
            iconFrame.SetBinding(BackgroundColorProperty, "Col");

            var desc = new Label { VerticalOptions = LayoutOptions.Center, FontSize = 14 };
            desc.SetBinding(Label.TextProperty, "Desc");
            desc.SetBinding(Label.TextColorProperty, "TextColor");

            var frame = new Frame
            {
                Padding = new Thickness(4, 2, 12, 2),
                CornerRadius = 25,
                HasShadow = false,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { iconFrame, desc } }
            };
            frame.SetBinding(BackgroundColorProperty, "BgCol");

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCmd");
            // The path "." passes the whole binding context, the item itself, as the parameter, so
            // one shared command can tell which filter was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            frame.GestureRecognizers.Add(tap);

            Content = frame;
        }
    }
}
