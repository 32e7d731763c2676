/*
 * Code-behind for a compiled XAML view derived from BaseCV, adding nothing beyond loading its
 * markup.
 */
using Fendenia.Utils;
using Fendenia.Utils.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdottoNonTrovatoCV : BaseCV
    {
        public ProdottoNonTrovatoCV()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
