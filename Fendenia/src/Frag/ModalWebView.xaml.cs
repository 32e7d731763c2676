/*
 * Builds a compiled XAML view bound to its own new WebViewVM, reachable through the public
 * currentBC field.
 */
using Fendenia.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalWebView : ContentView
    {
        public WebViewVM currentBC;

        public ModalWebView()
        {
            InitializeComponent();
            currentBC = new WebViewVM();

            // Child elements inherit this binding context.
            this.BindingContext = currentBC;
        }
    }
}
