/*
 * Shows a searchable list of generic records from the local Realm database, ordered by
 * description, and opens a details page when one is tapped. The constructor loads the local list
 * and, if the connector preference is on, asks the API for rows newer than the stored rowversion.
 * A successful save refreshes the list through the same filter path the search bar uses. Typing is
 * debounced: each keystroke cancels the previous pending delay, so only text left unchanged for
 * 400 ms is filtered. While visible, the view also reloads the list when a "GenericsUpdated"
 * message arrives.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CercaTestoCV : BaseCV, IApiCallback
    {
        private const string TAG = "CercaTestoCV";
        private CercaTestoVM currentBC = null;

        /// <summary>
        /// Replaced on every keystroke; the old source is cancelled so that only the latest pending
        /// filter survives.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// A deferred ordered query, not a materialized list: each Count, ToList or Where
        /// enumerates it again.
        /// </summary>
        IEnumerable<RlmGenericNew> allGenerics;

        private ApiGenericsNewInput apiGenericsInput;
        //
        private Views.MonocoloGenericsList parent = null;

        public CercaTestoCV()
        {
            InitializeComponent();
            //
            currentBC = new CercaTestoVM();
            BindingContext = currentBC;
            //
            search_bar.search_bar_entry.TextChanged += Search_Bar_TextChanged;
            search_bar.search_bar_entry.Placeholder = AppResources.Cerca;
            search_bar.MakeSmall();
            //
            ShowGenerics();
            GenericsUpdate();
        }

        public CercaTestoCV(Views.MonocoloGenericsList parent) : this()
        {
            this.parent = parent;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The subscription lives only between OnAppearing and OnDisappearing, so messages sent
            // while the view is hidden are not received here.
            MessagingCenter.Subscribe<string, int>("Messaging", "GenericsUpdated", (sender, arg) =>
            {
                ShowGenerics();
            });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<string, int>("Messaging", "GenericsUpdated");
        }

        private void ShowGenerics()
        {
            GenericsListLoad();
            // An empty result is stored as null rather than as an empty list.
            if (allGenerics != null && allGenerics.Count() > 0) {
                currentBC.Generics = allGenerics.ToList();
            } else {
                currentBC.Generics = null;
            }
        }

        void GenericsListLoad()
        {
            allGenerics = RlmDb.getInstance().All<RlmGenericNew>().OrderBy(g => g.desc);
        }

        void Search_Bar_TextChanged(object sender, TextChangedEventArgs e)
        {
            GenericsListFilterAsync(e.NewTextValue).SafeFireAndForget(false);
        }

        async Task GenericsListFilterAsync(string query)
        {
            try
            {
                // The swap comes before the cancel, so the new source belongs to this call.
                // Cancelling the old one ends the earlier call's delay as cancelled, which skips
                // its OnlyOnRanToCompletion continuation; the resulting exception is swallowed by
                // the empty catch.
                var previousToken = Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource());
                previousToken.Cancel();

                // Typing "abc" quickly starts three delays; the first two are cancelled, and only
                // the third runs Filter with "abc" after 400 ms. The continuation is scheduled on
                // the synchronization context captured here.
                await Task.Delay(TimeSpan.FromMilliseconds(400), cancellationTokenSource.Token)
                    .ContinueWith(async task => await Filter(query),
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnRanToCompletion,
                        TaskScheduler.FromCurrentSynchronizationContext());

            }
            catch
            {
            }
        }

        async Task Filter(string query)
        {
            // Blank or whitespace-only text shows the full list again.
            if (string.IsNullOrWhiteSpace(query))
            {
                currentBC.Generics = allGenerics != null ? allGenerics.ToList() : null;
                return;
            }

            query = query.Trim();
            if (string.IsNullOrWhiteSpace(query))
            {
                currentBC.Generics = allGenerics != null ? allGenerics.ToList() : null;
                return;
            }

            // HasData is changed only here and below, on the path with a non-blank query.
            if (allGenerics == null || allGenerics.Count() == 0)
            {
                currentBC.HasData = false;
                currentBC.Generics = null;
                return;
            }

            currentBC.HasData = true;

            // Case-insensitive substring match on desc, e.g. "ab" matches "Cab" and "ABC". The
            // result is assigned as a deferred sequence.
            var res = allGenerics.Where(g => g.desc.Contains(query, StringComparison.OrdinalIgnoreCase));
            currentBC.Generics = res;

        }

        void OnGenericSelection(object sender, SelectionChangedEventArgs e)
        {

            if (!(e.CurrentSelection.FirstOrDefault() is RlmGenericNew selectedGeneric))
                return;

            var collectionView = (CollectionView)sender;
            // Clearing the selection lets the same item be tapped again.
            collectionView.SelectedItem = null;

            try
            {
                var genId = selectedGeneric.genericId;
                var genDesc = selectedGeneric.desc;
                OpenDetails(genId, genDesc).SafeFireAndForget(false);
            }
            catch { }
        }

        async Task OpenDetails(int genId, string genDesc)
        {
            var page = new Views.CercaSchedaGenerici(genId, genDesc);
            Shell.SetTabBarIsVisible(page, false);

            // The current page is captured before the push and removed after it, so going back
            // skips this list.
            if (parent != null)
            {
                parent.SendValidation(genId);
                var currentpage = Navigation.NavigationStack.Last();
                await Shell.Current.Navigation.PushAsync(page, true);
                Navigation.RemovePage(currentpage);
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(page, true);
            }
        }


        void GenericsUpdate()
        {
            // No sync when the connector preference is off.
            if (!PrefsHelper.GetConnectorStatus())
                return;

            apiGenericsInput = new ApiGenericsNewInput();
            if (apiGenericsInput.IsExecuting())
                return;

            // Sends the last saved rowversion so that the server can return only newer rows.
            apiGenericsInput.localMaxRowversion = (ulong)PrefsHelper.GetGenericsRowversion();
            apiGenericsInput.Execute<ApiGenericsOutputNew>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }
            else
            {

                if (output.GetType() == typeof(ApiGenericsOutputNew))
                {
                    ApiGenericsOutputNew apiGenericOutput = (ApiGenericsOutputNew)output;

                    // Ignores responses that are not newer than the stored rowversion.
                    if ((ulong)PrefsHelper.GetGenericsRowversion() >= apiGenericOutput.maxRowversion)
                        return;

                    bool result_ = RlmGenericNew.SaveGenerics(apiGenericOutput.generics);
                    if (result_)
                    {
                        // The rowversion advances only after a successful save, so a failed save
                        // is requested again from the old value on the next sync.
                        PrefsHelper.SetGenericsRowversion((long)apiGenericOutput.maxRowversion);
                        // Reapplies the current search text so the list shows the newly saved
                        // rows.
                        GenericsListFilterAsync(search_bar.search_bar_entry.Text).SafeFireAndForget(false);
                    }

                }
                return;
            }
        }
    }
}
