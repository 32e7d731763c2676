/*
 * Code-behind for a XAML view that only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarioDay : ContentView
    {
		public CalendarioDay()
        {
			// Builds the controls declared in the XAML; without it the view stays empty.
			InitializeComponent();
		}
    }
}
