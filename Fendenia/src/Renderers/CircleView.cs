/*
 * BoxView with one added bindable double, BadgeCornerRadius, which is zero by default.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class CircleView : BoxView
    {
        public CircleView() : base()
        {
        }
        /// <summary>
        /// The default is written as a double because it must match returnType; a plain int 0 would
        /// be rejected.
        /// </summary>
        public static readonly BindableProperty BadgeCornerRadiusProperty = BindableProperty.Create(
            propertyName: "BadgeCornerRadius",
            returnType: typeof(double),
            declaringType: typeof(CircleView),
            defaultValue: (double)0.0);

        public double BadgeCornerRadius
        {
            get { return (double)GetValue(BadgeCornerRadiusProperty); }
            set { SetValue(BadgeCornerRadiusProperty, value); }
        }
    }
}
