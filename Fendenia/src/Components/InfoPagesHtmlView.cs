/*
 * Wraps a bound HTML fragment in a full page and shows that page as the web view's source. Setting
 * HtmlString runs HtmlContentChanged, which builds the page, sets the platform base URL and
 * assigns the result to Source.
 */
using System.Text;
using SkiaSharp.Views.Forms;
using Fendenia.Renderers;
using Fendenia.Utils;

using Xamarin.Forms;

namespace Fendenia.Components
{
    /// <summary>
    /// Web view that shows HtmlString inside a page that links style_fendenia.css and fixes the
    /// viewport.
    /// </summary>
    public class InfoPagesHtmlView : InfoPagesWebView
    {
        public static readonly BindableProperty HtmlStringProperty =
            BindableProperty.Create("HtmlString", typeof(string), typeof(InfoPagesHtmlView), null, BindingMode.OneWay, null, HtmlContentChanged);
        public string HtmlString
        {
            get => (string)GetValue(HtmlStringProperty);
            set => SetValue(HtmlStringProperty, value);
        }

        static void HtmlContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as InfoPagesHtmlView;

            if(view == null)
                return;

            var html = (string)newValue;

            // Only null is skipped; unlike ExtraInfoHtmlView, an empty or whitespace string still
            // replaces the page with one whose body is empty.
            if (html == null)
                return;

            // The fragment goes in verbatim inside a fixed head that links style_fendenia.css and
            // sets a viewport with scale 1.0 and no user zoom.
            StringBuilder sb = new StringBuilder();
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<link rel=\"stylesheet\" href=\"style_fendenia.css\">");
            sb.Append("<meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'>");
            sb.Append("</head>");
            sb.Append("<body>");
            sb.Append(html);
            sb.Append("</body>");
            sb.Append("</html>");

            var htmlSource = new HtmlWebViewSource();

            // The base URL comes from the platform IBaseUrl service. It is what lets the relative
            // style_fendenia.css link resolve.
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            htmlSource.Html = sb.ToString();

            view.Source = htmlSource;
            // Each time the view's BindingContext changes, this handler copies it to the
            // HtmlWebViewSource built in this call.
            view.BindingContextChanged += (sender, args) =>
            {
                htmlSource.BindingContext = view.BindingContext;
            };
        }
    }
}
