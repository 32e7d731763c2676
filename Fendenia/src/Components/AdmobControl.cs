/*
 * Declares a Xamarin.Forms view whose only state is a bindable ad unit id; it has no drawing logic
 * of its own.
 */
using Xamarin.Forms;

namespace Fendenia.Components
{
    public class AdmobControl : View
    {
        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }

        /// <summary>
        /// Defaulting to an empty string means the AdUnitId getter returns "" rather than null when
        /// nothing is set or bound.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(
            propertyName: nameof(AdUnitId),
            returnType: typeof(string),
            declaringType: typeof(AdmobControl),
            defaultValue: string.Empty);
    }
}
