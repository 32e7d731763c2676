/*
 * ViewCell carrying a bindable SelectedBackgroundColor that defaults to Color.Default and can be
 * set or bound per cell; nothing in this class applies the colour itself.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            propertyName: "SelectedBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(ExtendedViewCell),
            defaultValue: Color.Default);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
