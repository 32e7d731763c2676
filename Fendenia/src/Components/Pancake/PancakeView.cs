/*
 * Declares two bindable properties, a per-corner CornerRadius and a HasShadow flag, on a plain
 * ContentView. The shown class only stores the values and draws nothing itself.
 */
using Xamarin.Forms;

namespace Fendenia.Components.Pancake
{
    /// <summary>
    /// Content view with its own corner radius per corner and an optional shadow.
    /// </summary>
    public class PancakeView : ContentView
    {
        /// <summary>
        /// Defaults to default(CornerRadius), which is 0 on all four corners, so the view stays
        /// square until a radius is set.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        /// <summary>
        /// Defaults to false, so there is no shadow unless it is turned on.
        /// </summary>
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(
            nameof(HasShadow), typeof(bool), typeof(PancakeView), false);

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }
    }
}
