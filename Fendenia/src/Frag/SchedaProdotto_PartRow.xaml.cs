/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML.
 */
using Xamarin.Forms;
namespace Fendenia.Frag
{
    public partial class SchedaProdotto_PartRow : ContentView
    {
        public SchedaProdotto_PartRow()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
