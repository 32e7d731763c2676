/*
 * Code-behind for a XAML-defined view deriving from BaseCV, whose constructor loads the compiled
 * XAML layout.
 */
using Fendenia.Utils;
using System.Runtime.Serialization.Json;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fendenia.Utils.Localization;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdottoNonGestitoCV : BaseCV
    {
        public ProdottoNonGestitoCV()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
