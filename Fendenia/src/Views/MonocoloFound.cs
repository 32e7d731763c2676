/*
 * Shows the result page for a recognized photo: the constructor builds a description from the
 * status output and gives the view model its image and its back, right and wrong commands. Each
 * navigation handler sets and clears the view model's IsBusy flag, so only one runs at a time, and
 * every command's can-execute check reads the same flag. Forward moves push the next page and then
 * take this page off the stack, so going back from there skips it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Xamarin.Forms;

namespace Fendenia.Views
{
    public partial class MonocoloFound : BaseContentPage
    {
        private const string TAG = nameof(MonocoloFound);

        private MonocoloFoundVM bc;

        private ApiMonocoloGetStatusOutput found_item;
        private int                        photo_id;

        public MonocoloFound(byte[] photo, ApiMonocoloGetStatusOutput found_item, int photo_id)
        {
            InitializeComponent();
            this.photo_id    = photo_id;
            this.found_item  = found_item;
            bc               = new MonocoloFoundVM();
            this.BindingContext = bc;

            // Disabled while any navigation handler is running.
            this.bc.BackCmd = new AsyncCommand(this.GoBack, _ => !this.bc.IsBusy);
            this.bc.Image   = photo;
            var desc = new System.Text.StringBuilder();
            // Generic wording needs all three: a positive id, a non-blank name and a non-null
            // generic object. Otherwise the product parts are used, and if neither applies the
            // description stays empty.
            if (found_item.genericId > 0 && !String.IsNullOrWhiteSpace(found_item.genericName) && found_item.generic != null)
            {
                desc.Append(found_item.genericName);
            }
            else
            if (found_item.product   != null && found_item.product.vBins != null && found_item.product.parts != null)
            {
                // Maps bins by id so each part can find its bin. Duplicate bin ids make
                // ToDictionary throw here, inside the constructor.
                var h = found_item.product.vBins.ToDictionary(b => b.id);
                // The separator is empty before the first part and a newline after it, so two
                // parts give "A: x" and "B: y" on separate lines with no trailing newline.
                String sep = "";
                foreach (var part in found_item.product.parts)
                {
                    desc.Append(sep);
                    desc.Append(part.desc);
                    desc.Append(": ");

                    // A part's own category wins over its bin's description. If it has neither,
                    // its line ends with ": ".
                    if (!String.IsNullOrWhiteSpace(part.category))
                    {
                        desc.Append(part.category);
                    }
                    else
                    if (h.ContainsKey(part.vBinId))
                    {
                        ApiVirtualBin bin = h[part.vBinId];
                        desc.Append(bin.desc);
                    }
                    sep = Environment.NewLine;
                }
            }
            this.bc.Desc     = desc.ToString();

            this.bc.RightCmd = new AsyncCommand(this.GoToDetails , _ => !this.bc.IsBusy);
            this.bc.WrongCmd = new AsyncCommand(this.GoToGenericList, _ => !this.bc.IsBusy);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnBackPressed()
        {
            // Hardware back goes through GoBack, so the busy guard applies to it as well.
            this.GoBack().SafeFireAndForget(false);
        }

        private async Task GoBack()
        {
            if (this.bc.IsBusy) return;
            this.bc.IsBusy = true;

            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception x)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(GoBack), x.ToString());
                FirebaseExceptionLogger.LogException(x);
            }

            // Reached even when the pop fails, because the exception is caught, so the page does
            // not stay busy.
            this.bc.IsBusy = false;
        }

        private async Task GoToDetails()
        {
            if (this.bc.IsBusy) return;
            this.bc.IsBusy = true;

            try
            {
                await this.GoToPage(new MonocoloDetails(found_item, photo_id));
            }
            catch (Exception x)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(GoBack), x.ToString());
                FirebaseExceptionLogger.LogException(x);
            }

            this.bc.IsBusy = false;
        }


        private async Task GoToGenericList()
        {
            if (this.bc.IsBusy) return;
            this.bc.IsBusy = true;

            try
            {
                await this.GoToPage(new MonocoloGenericsList(photo_id));
            }
            catch (Exception x)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(GoBack), x.ToString());
                FirebaseExceptionLogger.LogException(x);
            }

            this.bc.IsBusy = false;
        }


        private async Task GoToPage(BaseContentPage dst)
        {
            Shell.SetTabBarIsVisible(dst, false);
            // The current top page is captured before the push, since afterwards Last() would
            // return the new page.
            Page myPage = this.Navigation.NavigationStack.Last();
            await Shell.Current.Navigation.PushAsync(dst);
            // Removed only after the push, so the stack is never left without this page's
            // replacement.
            Navigation.RemovePage(myPage);
        }
    }
}
