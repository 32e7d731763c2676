/*
 * Code-behind for a StackLayout whose children are declared in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltriMappaCV : StackLayout
    {
        public FiltriMappaCV()
        {
            // Builds the XAML-declared children, which the attribute above compiles at build time.
            InitializeComponent();
        }
    }
}
