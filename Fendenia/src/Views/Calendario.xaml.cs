/*
 * Shows a week of waste-collection calendar entries read from a Realm database, lets the user move
 * one week back or forward, and opens a modal web view with a bin's information page. The
 * constructor builds the page view model, fills the municipality names, wires the commands, works
 * out the current week and renders it through ShowWeek. ShowWeek builds one day view model per
 * date, with one part per stored entry. A part's info command calls OpenInfoView, which starts an
 * info-page download with this page as callback; OnApiCallComplete then puts the returned HTML
 * into the web view. The page view model's IsBusy flag is the shared guard that keeps navigation,
 * week changes and info opening from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Converters;
using Fendenia.ViewModel;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{


    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("NotifCalEvent", "calEvent")]
    public partial class Calendario : BaseContentPage, IApiCallback
    {
        /// <summary>
        /// Tag passed to Logger so that log lines from this page can be identified.
        /// </summary>
        private const string TAG = nameof(Calendario);
        
        /// <summary>
        /// Page view model, also set as BindingContext; its IsBusy flag is read by every command's
        /// can-execute check on this page.
        /// </summary>
        private CalendarioVM currentBC;
        
        public Calendario()
        {
            InitializeComponent();
            
            currentBC = new CalendarioVM();
            BindingContext = currentBC;
            
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if(municipality!=null)
            {
                // A non-blank parentName means the stored municipality is a zone: the parent is
                // shown as the comune and the record's own name as the zona. Otherwise the record
                // itself is the comune and no zona is shown.
                if (String.IsNullOrWhiteSpace(municipality.parentName))
                {
                    currentBC.ComuneName = municipality.name;
                    currentBC.ZonaName = null;
                }
                else
                {
                    currentBC.ComuneName = municipality.parentName;
                    currentBC.ZonaName = municipality.name;
                }
                
            }
            
            currentBC.BackCmd = new AsyncCommand((() => NavBack()),
                                                  (_) => currentBC.IsBusy == false);
            
            currentBC.PrevWeekCmd = new Command((_) => ShowPrevWeek(),
                                              (_) => currentBC.IsBusy == false);
            
            currentBC.NextWeekCmd = new Command((_) => ShowNextWeek(),
                                                  (_) => currentBC.IsBusy == false);
            
            // The web view has its own view model with a separate IsBusy flag, so closing the info
            // view is guarded independently of the page's busy state.
            WebViewVM webviewVM = new WebViewVM();
            webviewVM.CloseCmd = new AsyncCommand((() => CloseInfoViewAsync()),
                                                 (_) => webviewVM.IsBusy == false);
            webview.BindingContext = webviewVM;
            
            
            // Week bounds come from the current moment; only their date parts are kept in the view
            // model, and the first week is rendered while the page is still being constructed.
            DateTimeOffset fDay, eDay;
            CalendarDateUtils.GetFirstAndLastDayOfWeek(DateTimeOffset.Now,out fDay,out eDay);
            currentBC.WeekFirstDay = fDay.Date;
            currentBC.WeekLastDay = eDay.Date;
            ShowWeek(fDay, eDay);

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
        /// Back first dismisses an open info modal by simply hiding it, without the slide-out
        /// animation or HTML clearing done in CloseInfoViewAsync; only when no modal is shown does
        /// it pop the page.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (modalwebview_cnt.IsVisible)
            {
                modalwebview_cnt.IsVisible = false;
            }
            else
            {
                NavBack().SafeFireAndForget();
            }
        }
        
        private async Task NavBack()
        {
            // Returns early while busy, so repeated back taps cannot start a second PopAsync.
            if(currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;
            await Navigation.PopAsync(false);
            currentBC.IsBusy = false;
        }
        
        
        
        
        private void ShowPrevWeek()
        {
            if(currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;

            // Both bounds move by the same seven days, so the span keeps its length; for example,
            // a Monday to Sunday week becomes the previous Monday to Sunday.
            currentBC.WeekFirstDay = currentBC.WeekFirstDay.AddDays(-7);
            currentBC.WeekLastDay = currentBC.WeekLastDay.AddDays(-7);
            
            ShowWeek(currentBC.WeekFirstDay,currentBC.WeekLastDay);
            
            currentBC.IsBusy = false;
        }

        
        private void ShowNextWeek()
        {
            if(currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;

            currentBC.WeekFirstDay = currentBC.WeekFirstDay.AddDays(7);
            currentBC.WeekLastDay = currentBC.WeekLastDay.AddDays(7);
            
            ShowWeek(currentBC.WeekFirstDay,currentBC.WeekLastDay);
            
            currentBC.IsBusy = false;

        }
        
        /// <summary>
        /// Walks day by day from startDate up to and including endDate's date, so a seven-day span
        /// produces seven day view models, and then replaces the whole Days list at once.
        /// </summary>
        private void ShowWeek(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            Realm db = RlmDb.getInstance();
            // Today is decided by the local calendar date, not by UTC.
            DateTime now = DateTimeOffset.Now.Date;
            var day = startDate;
            var days = new List<CalendarioDayVM>();
            while (day.Date <= endDate.Date)
            {
                var dayVM = new CalendarioDayVM();
                dayVM.Day = day;
                dayVM.IsToday = day.Date == now;
                

                // The local midnight of the day is converted to UTC and matched exactly against
                // the stored day value. For example, at UTC+2, midnight on a given day becomes
                // 22:00 UTC on the previous day.
                DateTimeOffset dayUTC = day.Date.ToUniversalTime();
                IRealmCollection<RlmCalendarEntry> calEntries = null;
                try
                {
                    // Entries are sorted by start, then end, then bin description, so entries with
                    // the same times appear in alphabetical order. If the query throws, the error
                    // is logged and reported, and the day is shown without parts.
                    calEntries = db.All<RlmCalendarEntry>().Where(c => c.day == dayUTC).OrderBy(c => c.start)
                        .ThenBy(c => c.end).ThenBy(c => c.bin.desc).AsRealmCollection();
                }catch(Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(ShowWeek), ex.ToString());
                    FirebaseExceptionLogger.LogException(ex);
                }
                
                // Days with no entries never have Parts assigned.
                if (calEntries != null && calEntries.Count > 0)
                {
                    // Only the first part of each day gets IsFirst set to true.
                    bool isFirst = true;
                    
                    var parts = new List<CalendarioDayPartVM>();
                    foreach (RlmCalendarEntry calEvent in calEntries)
                    {
                        var part = new CalendarioDayPartVM();
                        part.BinId = calEvent.binId;
                        part.IsFirst = isFirst;
                        part.Tit = calEvent.bin.desc;
                        part.ColorUint = (uint)calEvent.bin.color;
                        part.Icon = calEvent.bin.icon;
                        part.Desc = CalendarDateUtils.GetEventTiming(calEvent);
                        // The info command is created only for bins that have an info page; for
                        // other bins InfoCmd stays unset. The command passes its integer parameter
                        // to OpenInfoView.
                        if (calEvent.bin.hasInfoPage)
                        {
                            part.InfoCmd = new Command<int>(OpenInfoView,
                                (_) => currentBC.IsBusy == false);
                        }

                        if (isFirst)
                        {
                            isFirst = false;
                        }
                        
                        parts.Add(part);
                    }

                    dayVM.Parts = parts;

                }
                days.Add(dayVM);
                
                day = day.AddDays(1);
            }
            
            currentBC.Days = days;

        }


        /// <summary>
        /// Looks up the bin by primary key and asks InfosDownload for its virtual-bin info sheet,
        /// passing this page as the callback. The header fields are filled and the modal is shown
        /// at once, without waiting for the content.
        /// </summary>
        private void OpenInfoView(int binId)
        {
            if(currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;
            RlmBin bin = RlmDb.getInstance().Find<RlmBin>(binId);
            WebViewVM wbVM = (WebViewVM)webview.BindingContext;
            
            if(bin == null || webview == null)
            {
                currentBC.IsBusy = false;
                return;
            }
            
            InfosDownload.Download(new Hashtable()
            {
                { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN },
                { "BIN_ID", bin.binId}
            },this);
            
            
            wbVM.Title = bin.desc;
            wbVM.ColorUint = (uint)bin.color;
            wbVM.Icon = bin.icon;
            
            // The busy flag is released before the opening animation runs, so the page commands
            // become usable again right away.
            currentBC.IsBusy = false;
            
            // The web view starts one screen height below the visible area and the overlay starts
            // fully transparent. Over 500 ms the web view slides up into place while the overlay
            // fades to 0.6.
            webview.TranslationY = ScreenUtils.DeviceHeight;
            modaloverlay.Opacity = 0.0;
            modalwebview_cnt.IsEnabled=true;
            modalwebview_cnt.IsVisible = true;
            
            
            webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            modaloverlay.FadeTo(0.6, 500, Easing.CubicOut);

        }
        
        /// <summary>
        /// Only the overlay fade is awaited; the slide-down runs at the same time for the same 500
        /// ms. The container is hidden only after the fade, and then the HTML is cleared so stale
        /// content is not shown the next time the view opens.
        /// </summary>
        private async Task CloseInfoViewAsync()
        {
            WebViewVM wbVM = (WebViewVM)webview.BindingContext;
            
            if (wbVM != null)
            {
                // The web view model's busy flag blocks a second close while the animation is
                // running.
                if(wbVM.IsBusy)
                    return;
                
                wbVM.IsBusy = true;
            }

            webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
            await modaloverlay.FadeTo(0.0, 500, Easing.CubicIn);
            
            modalwebview_cnt.IsVisible = false;
            modalwebview_cnt.IsEnabled = false;
            
            modalwebview_cnt.IsVisible = false;
            modalwebview_cnt.IsEnabled = false;

            if (wbVM != null)
            {
                wbVM.HtmlStr = "";
                wbVM.IsBusy = false;
            }
        }


        /// <summary>
        /// Dispatches on the exact runtime type of the input; results of any other request type are
        /// ignored.
        /// </summary>
        public void OnApiCallComplete(ApiInput input, System.Net.HttpStatusCode result, ApiOutput output)
        {
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                OnApiCallCompleteInfoPage((ApiInfoPageInput) input, result, (ApiInfoPageOutput) output);
            }
        }


        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, System.Net.HttpStatusCode result, ApiInfoPageOutput output)
        {
            // Only a non-OK status shows an error modal to the user; a null output or blank
            // content is just logged, which leaves the modal open with its header and no HTML.
            if (result != System.Net.HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(Resx.AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage),"http error : "+result.ToString());
                return;

            }
            if (output == null)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage),"output is null");
                return;
            }
            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage),"content is null or empty");
                return;
            }

            WebViewVM wbVM = (WebViewVM)webview.BindingContext;
            if (wbVM != null)
            {
                // Setting HtmlStr loads the page content, and the container is made visible and
                // enabled again.
                wbVM.HtmlStr = output.content;
                modalwebview_cnt.IsVisible = true;
                modalwebview_cnt.IsEnabled = true;
            }
            
        }

        /// <summary>
        /// Write-only property bound to the calEvent navigation query parameter through the
        /// QueryProperty attribute.
        /// </summary>
        public string NotifCalEvent
        {
            set
            {
                
            }
        }
    }
}
