/*
 * Builds the app's tab shell and, when the static flag was set before construction, opens on the
 * second tab once, then clears the flag.
 */
using Fendenia.Utils;
using Fendenia.Views;
using Xamarin.Forms;

namespace Fendenia
{
    public partial class AppShell : Shell
    {
        private const string TAG = "AppShell";
        public static bool show_comune = false;

        public AppShell()
        {
            InitializeComponent();

            if (show_comune)
            {
                // Cleared here so that later shells open on the default tab unless the flag is set
                // again.
                show_comune = false;
                tabBar.CurrentItem = tabBar.Items[1];
            }
        }

        private void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {
        }

        private void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {
        }
    }
}
