/*
 * Entry with a bindable BorderColor, gray by default, and a bindable BorderWidth whose default
 * depends on the platform the app runs on.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{

    public class SearchBarEntry : Entry
    {
        public SearchBarEntry()
        {
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(SearchBarEntry),
            defaultValue: Color.Gray);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// The default is computed once, when the static field is initialized: 1 on iOS and 2
        /// elsewhere. Setting BorderWidth on an instance overrides it for that instance only.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
            propertyName: "BorderWidth",
            returnType: typeof(int),
            declaringType: typeof(SearchBarEntry),
            defaultValue: BorderWidthDefaultValue());

        /// <summary>
        /// On Android, for example, RuntimePlatform is not Device.iOS, so w stays 2.
        /// </summary>
        private static int BorderWidthDefaultValue()
        {
            int w = 2; // iOS: 1, other platforms: 2
            if (Device.RuntimePlatform == Device.iOS)
            {
                w = 1;
            }
            return w;
        }

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
