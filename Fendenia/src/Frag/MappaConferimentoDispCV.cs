/*
 * Lays out one bin row in code: a coloured icon frame, a label that takes the free width, and an
 * info image at the end. All of them are bound to the row's BindingContext. The icon frame's size
 * and corner radius are bound as well, so each item decides how large and how round its icon is
 * drawn.
 */
using Xamarin.Forms;

namespace Fendenia.Frag
{
    /// <summary>
    /// A bin of a collection point (item BinVM): colour and icon (larger for the main bin), name,
    /// and an info button when the bin has an info page.
    /// </summary>
    public class MappaConferimentoDispCV : ContentView
    {
        public MappaConferimentoDispCV()
        {
            var icon = new Image();
            icon.SetBinding(Image.SourceProperty, "IconStream");
            var iconFrame = new Frame { Padding = 6, HasShadow = false, Content = icon };
            iconFrame.SetBinding(BackgroundColorProperty, "Col");
            // Width and height both bind to IconSize, so the frame stays square. With
            // IconCornerRadius at half of IconSize it becomes a circle.
            iconFrame.SetBinding(WidthRequestProperty, "IconSize");
            iconFrame.SetBinding(HeightRequestProperty, "IconSize");
            iconFrame.SetBinding(Frame.CornerRadiusProperty, "IconCornerRadius");

            var desc = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            desc.SetBinding(Label.TextProperty, "Desc");

            var info = new Image { Source = "area_info_green", WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };
            // Hidden when HasInfoPage is false. An invisible view receives no taps, so the info
            // command cannot run for bins without a page.
            info.SetBinding(IsVisibleProperty, "HasInfoPage");
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "InfoCommand");
            // "." passes the bin item itself to InfoCommand, so one command serves every row.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            info.GestureRecognizers.Add(tap);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 4),
                Children = { iconFrame, desc, info }
            };
        }
    }
}
