/*
 * Runs the settings home page: the constructor builds the view model, wires its commands and fills
 * the displayed values from preferences and system info. Navigation commands push subpages through
 * Shell with the tab bar hidden, while the two info commands start a background download and get
 * the result back through OnApiCallComplete, since the page is the download's callback. The view
 * model's IsBusy flag is shared by every action. Each action sets it first and clears it when its
 * navigation ends, or, for downloads, when the callback ends, so only one action runs at a time.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioniHome : BaseContentPage, IApiCallback
    {
        const string TAG = "ImpostazioniHome";

        ImpostazioniVM currentBC;

        public ImpostazioniHome()
        {
            InitializeComponent();

            currentBC = new ImpostazioniVM();
            BindingContext = currentBC;

            // Each command's can-execute test reads IsBusy, and each method checks it again on
            // entry, so a repeated tap during a running action returns at once.
            currentBC.GoBack = new AsyncCommand(GoBack, (_) => !currentBC.IsBusy);
            currentBC.GoNotifiche = new AsyncCommand(GoNotifiche, (_) => !currentBC.IsBusy);
            currentBC.GoLingua = new AsyncCommand(GoLingua, (_) => !currentBC.IsBusy);
            currentBC.ShowPartners = new AsyncCommand(ShowPartners, (_) => !currentBC.IsBusy);
            currentBC.ShowFendeniaInfos = new AsyncCommand(ShowFendeniaInfos, (_) => !currentBC.IsBusy);

            currentBC.HasCal = RlmCalendarEntry.HasCalendar();

            currentBC.AppVersion = "Fendenia v" + SysUtils.appVersion + " build " + SysUtils.appBuildNumber + " " + SysConstants.ReleaseType;
            currentBC.DeviceUid = "UID: " + SysUtils.deviceUid;

            string connectorStatus;
            // A true stored status is shown as "OK" and false as "NOK", giving text such as "Last
            // update: <local date> - NOK".
            bool connectorStatusBool = PrefsHelper.GetConnectorStatus();
            if (connectorStatusBool)
                connectorStatus = "OK";
            else
                connectorStatus = "NOK";

            DateTime connectorUpdateDate = PrefsHelper.GetConnectorUpdateDate();
            // ToLocalTime leaves a Local date unchanged and treats an Unspecified one as UTC, so
            // the shown time depends on how the date was stored.
            currentBC.ConnectorUpdateDate = "Last update: " + connectorUpdateDate.ToLocalTime().ToString() + " - " + connectorStatus;

            currentBC.NextAlarmDate = PrefsHelper.GetCalendarAlarmsNext();
            // A null selected language is replaced with an empty string so the lookup never gets a
            // null key; an unknown code leaves langDesc null, and CurrentLanguage becomes null.
            Utils.Localization.LangUtils.GetSupportedLangs().TryGetValue(PrefsHelper.GetSelectedLang() ?? "", out string langDesc);
            currentBC.CurrentLanguage = langDesc;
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
            // The hardware back button goes through GoBack, so it obeys the same busy guard as the
            // command.
            GoBack().SafeFireAndForget();
        }

        private async Task GoBack()
        {
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;
            try
            {
                // Popping without animation returns to the previous page; any failure is only
                // logged, and IsBusy is cleared after the catch either way.
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception exc)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", exc.ToString());
            }
            currentBC.IsBusy = false;
        }

        private async Task GoLingua()
        {
            if (currentBC.IsBusy)
                return;
            currentBC.IsBusy = true;
            ImpostazioniLingua página = new ImpostazioniLingua();
            Shell.SetTabBarIsVisible(página, false);
            // IsBusy is cleared only after the animated push finishes, which keeps further taps
            // blocked during the transition.
            await Shell.Current.Navigation.PushAsync(página, true);
            currentBC.IsBusy = false;
        }

        private async Task GoNotifiche()
        {
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;
            ImpostazioniNotifiche página = new ImpostazioniNotifiche();
            Shell.SetTabBarIsVisible(página, false);
            await Shell.Current.Navigation.PushAsync(página, true);
            currentBC.IsBusy = false;
        }

        private async Task ShowPartners()
        {
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;

            // The download runs on a pool thread, and IsBusy is not cleared here: it stays set
            // until OnApiCallComplete handles the response.
            await Task.Run(() =>
            {
                // The disclaimer template is asked for with all area, bin and POI ids at zero,
                // because the page is not tied to a specific item.
                ApiInfoPageType mType = ApiInfoPageType.SCHEDA_INFORMATIVA_DISCLAIMER;

                Hashtable mHashTable = new Hashtable
                {
                    ["PAGE_TEMPLATE_TYPE"] = mType,
                    ["AREA_ID"] = 0,
                    ["BIN_ID"] = 0,
                    ["POI_ID"] = 0,
                };

                // Passing this page as the callback routes the response into OnApiCallComplete.
                InfosDownload.Download(mHashTable, this);
            });
        }

        private async Task ShowFendeniaInfos()
        {
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;

            await Task.Run(() =>
            {
                ApiInfoPageType mType = ApiInfoPageType.SCHEDA_INFORMATIVA_FENDENIA_INFO_PAGE;

                Hashtable mHashTable = new Hashtable
                {
                    ["PAGE_TEMPLATE_TYPE"] = mType,
                    ["AREA_ID"] = 0,
                    ["BIN_ID"] = 0,
                    ["POI_ID"] = 0,
                };

                InfosDownload.Download(mHashTable, this);
            });
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // The exact type comparison means only ApiInfoPageInput itself is handled; other
            // inputs, subclasses included, are ignored and leave IsBusy as it is.
            if (input.GetType() == typeof(ApiInfoPageInput))
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
        }

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // A non-OK status shows an error modal and logs the code; a null output clears busy
            // silently; blank content is only logged. Each path clears IsBusy before returning.
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
                currentBC.IsBusy = false;
                return;
            }

            if (output == null)
            {
                currentBC.IsBusy = false;
                return;
            }

            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                currentBC.IsBusy = false;
                return;
            }

            // The Fendenia info page gets the fixed "Fendenia" title; every other template falls back
            // to the partner title, so a new page type will show the partner title unless added here.
            string title = input.templateType == (int)ApiInfoPageType.SCHEDA_INFORMATIVA_FENDENIA_INFO_PAGE ? "Fendenia" : AppResources.ImpostazioniPartner;
            // The push is fire-and-forget, so IsBusy is cleared before the new page finishes
            // appearing.
            ShowInfoPage(title, output.content).SafeFireAndForget();

            currentBC.IsBusy = false;
        }

        private async Task ShowInfoPage(string title, string content)
        {
            WebViewDetailPage página = new WebViewDetailPage(title, content);
            Shell.SetTabBarIsVisible(página, false);
            await Shell.Current.Navigation.PushAsync(página, true);
        }
    }
}
