/*
 * Shows a thank-you page whose back press and BackToRoot handler both pop the Shell navigation
 * stack to its root page. Both start the same NavBack task without awaiting it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fendenia.Utils.Command;
using Fendenia.Utils;
using Fendenia.Frag;
using Xamarin.Essentials;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchermataGrazie : BaseContentPage
    {
        private const string TAG = "SchermataGrazie";
        public SchermataGrazie()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// A back press goes to the root page rather than the previous page, through the same path
        /// as the BackToRoot handler.
        /// </summary>
        protected override void OnBackPressed()
        {
            NavBack().SafeFireAndForget(false);
        }

        public void BackToRoot(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget(false);
        }

        /// <summary>
        /// Exceptions are caught here because callers never await this task. A failed pop is
        /// written to the local log under this page's tag and sent to the Firebase exception
        /// logger.
        /// </summary>
        private async Task NavBack()
        {
            try
            {
                await Shell.Current.Navigation.PopToRootAsync();
            }
            catch (Exception x)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", x.ToString());
                FirebaseExceptionLogger.LogException(x);
            }

        }
    }
}
