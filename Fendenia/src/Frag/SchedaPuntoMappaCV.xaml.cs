/*
 * Reusable Xamarin.Forms view whose layout comes entirely from its compiled XAML.
 */
using Fendenia.Utils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedaPuntoMappaCV : ContentView
    {
        public SchedaPuntoMappaCV()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
