// Stand-in for Lottie.Forms 3.x (namespace Lottie.Forms): the view that plays a Lottie animation
// file. Nothing is drawn; it keeps the file name and play settings the XAML gives it.
namespace Lottie.Forms
{
    public class AnimationView : Xamarin.Forms.View
    {
        public static readonly Xamarin.Forms.BindableProperty AnimationProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), default(string));

        public static readonly Xamarin.Forms.BindableProperty LoopProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false);

        public static readonly Xamarin.Forms.BindableProperty AutoPlayProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false);

        // The animation file name (a JSON file among the platform's assets).
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool Loop
        {
            get => (bool)GetValue(LoopProperty);
            set => SetValue(LoopProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }
    }
}
