/*
 * Detail page for one symbol. The constructor joins the symbol's main info and its extra sections
 * into one HTML string, lists the symbol's other icons in a grid sized to fit them, and turns its
 * parts into bindable items whose callbacks open an info modal or a map or calendar page. The
 * modal's content comes later: OpenInfoModalView starts a download with this page as the
 * IApiCallback, and OnApiCallComplete passes the result to the web view's view model. The IsBusy
 * flag on the page view model stops navigation from running twice at once, and the web view
 * model's own IsBusy stops the modal from closing twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Fendenia.Views;
using Fendenia.Api;
using Fendenia.Api.Output;
using Fendenia.ViewModel;
using Fendenia.Api.Input;
using Fendenia.Resx;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;
using Fendenia.Services;
using Xamarin.Forms;

namespace Fendenia.Views {
  public partial class CercaSimboliDettaglio : BaseContentPage, IApiCallback {
    private const string TAG = "CercaSimboliDettagli";
    /// <summary>
    /// Page binding context; its IsBusy flag is shared by GoBack, ApriMappa, ApriCalendario and the
    /// BackNavCmd can-execute check.
    /// </summary>
    SimboloDettaglioVM currentBC;

    public CercaSimboliDettaglio(SimboloVM simbolo, ApiSymbolDetailsOutputNew simboloDetails) {
      InitializeComponent();
      // binding
      currentBC = new SimboloDettaglioVM();
      BindingContext = currentBC;

      StringBuilder htmlString = new StringBuilder();
      // sep starts empty so the first section has no rule above it, and becomes an hr once any
      // section is written. Example: info plus two extra sections gives info, hr, extra1, hr,
      // extra2; with blank info the first extra section has no rule.
      string sep = "";
      if(!string.IsNullOrWhiteSpace(simboloDetails.symbol.info)) {
        htmlString.Append(simboloDetails.symbol.info);
        sep = "<hr style=\"border-top: solid 1px #dedede;\"/>";
      }
      // aggiunta extra sections
      if(simboloDetails.infos != null && simboloDetails.infos.Count > 0) {
        foreach(ApiExtraInfo extraInfo in simboloDetails.infos) {
          htmlString.Append(sep);
          htmlString.Append(extraInfo.content);
          sep = "<hr style=\"border-top: solid 1px #dedede;\"/>";
        }
      }

      currentBC.SymId = simboloDetails.symbol.symId;
      currentBC.Desc = simboloDetails.symbol.desc;
      currentBC.Info = htmlString.ToString();
      currentBC.ChosenIcon = simbolo.Icon;

      currentBC.BackNavCmd = new AsyncCommand(GoBack, (_) => !currentBC.IsBusy);

      List<SimboloVM> otherIcons = new List<SimboloVM>();
      // Every icon except the one whose id matches the chosen symbol's IconId, which is already
      // shown as ChosenIcon.
      foreach(ApiSymbolIcon icon in simboloDetails.symbol.icons) {
        if(icon.iconId != simbolo.IconId) {
          SimboloVM SimboloVM = new SimboloVM();
          SimboloVM.IconId = icon.iconId;
          SimboloVM.Icon = icon.icon;
          otherIcons.Add(SimboloVM);
        }
      }
        currentBC.OtherIcons = otherIcons;
      //setting altezza collection altri simboli
      int rows = currentBC.OtherIcons.Count / 3;
      if((currentBC.OtherIcons.Count % 3) > 0) rows++;
      altri_simboli_list.HeightRequest = rows * 100;
      // partDetails bindings
      currentBC.Parts = BindingUtils.ConvertApiParts(simboloDetails.parts, simboloDetails.vBins,
        true,
        OpenInfoModalView,
        OpenDetailsView
      ); ;
      // The web view has its own view model, apart from the page's, so the modal's busy state and
      // content are kept separately.
      WebViewVM infoPageVM = new WebViewVM();
      infoPageVM.CloseCmd = new AsyncCommand(CloseInfoModalViewAsync, (_) => !infoPageVM.IsBusy);
      webview.BindingContext = infoPageVM;

    }

    protected override void OnAppearing() {
      base.OnAppearing();
    }

    protected override void OnDisappearing() {
      base.OnDisappearing();
    }

    /// <summary>
    /// A visible modal is closed first; only when it is hidden does back pop the page.
    /// </summary>
    protected override void OnBackPressed() {
      if(modalwebview_cnt.IsVisible) {
        CloseInfoModalViewAsync().SafeFireAndForget(false);
        return;
      }
      GoBack().SafeFireAndForget(false);
    }

    public void OnApiCallComplete(ApiInput input, System.Net.HttpStatusCode result, ApiOutput output) {
      // The exact input type is compared, so only ApiInfoPageInput results are handled and any
      // other result is ignored.
      if(input.GetType() == typeof(ApiInfoPageInput)) {
        OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
      }
    }

    private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, System.Net.HttpStatusCode result, ApiInfoPageOutput output) {
      // Only an HTTP error shows the error modal; a null output or blank content is just logged
      // and leaves the modal's current content in place.
      if(result != System.Net.HttpStatusCode.OK) {
        ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);
        Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
        return;
      }
      if(output == null) {
        Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "output is null");
        return;
      }
      if(string.IsNullOrWhiteSpace(output.content)) {
        Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
        return;
      }
      WebViewVM infoPageVM = (WebViewVM)webview.BindingContext;
      if(infoPageVM != null) {
        infoPageVM.HtmlStr = output.content;
      }
    }

    /// <summary>
    /// Starts the download, then slides the panel up from below the screen while the overlay fades
    /// to 0.6 over 500 ms. The animations are not awaited, and the HTML arrives later through
    /// OnApiCallComplete.
    /// </summary>
    private void OpenInfoModalView(BinVM bin) {
      WebViewVM webviewVM = (WebViewVM)webview.BindingContext;

      if(bin == null || webview == null) {
        return;
      }
      var table = new Hashtable
      {
        {"PAGE_TEMPLATE_TYPE" , ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN},
        {"BIN_ID" , bin.BinId}
      };
      InfosDownload.Download(table, this);

      webviewVM.Title = bin.Desc;
      webviewVM.ColorUint = bin.ColorUint;
      webviewVM.Icon = bin.Icon;

      // The panel is moved off-screen before it is made visible so that it slides into view.
      webview.TranslationY = ScreenUtils.DeviceHeight;
      modaloverlay.Opacity = 0;
      modalwebview_cnt.IsEnabled = true;
      modalwebview_cnt.IsVisible = true;

      webview.TranslateTo(0, 0, 500, Easing.CubicOut);
      modaloverlay.FadeTo(0.6, 500, Easing.CubicOut);
    }

    /// <summary>
    /// The slide-out and the fade both take 500 ms and run together, but only the fade is awaited
    /// before the panel is hidden. HtmlStr is then cleared so the next bin does not briefly show
    /// the previous page.
    /// </summary>
    async private Task CloseInfoModalViewAsync() {
      WebViewVM webviewVM = (WebViewVM)webview.BindingContext;

      if(webviewVM != null) {
        if(webviewVM.IsBusy) {
          return;
        }
        webviewVM.IsBusy = true;
      }
      webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget(false);
      await modaloverlay.FadeTo(0, 500, Easing.CubicIn);
      modalwebview_cnt.IsVisible = false;
      modalwebview_cnt.IsEnabled = false;
      if(webviewVM != null) {
        webviewVM.HtmlStr = "";
        webviewVM.IsBusy = false;
      }
    }

    async Task GoBack() {
      if(currentBC.IsBusy)
        return;
      currentBC.IsBusy = true;
      // IsBusy is cleared even when the pop throws, since the exception is caught and logged.
      try {
        await Shell.Current.Navigation.PopAsync(false);
      }
      catch(Exception ex) {
        Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", ex.ToString());
      }
      currentBC.IsBusy = false;
    }

    private void OpenDetailsView(Prodotto_PartDetailsVM details) {
      // Only calendar and the two POI types act; any other type does nothing.
      if(details == null || details.Bin == null)
        return;
      switch(details.Type) {
        case PartDetailsType.CALENDAR:
          ApriCalendario(details).SafeFireAndForget(false);
          break;
        case PartDetailsType.POI:
        case PartDetailsType.POI_ECONOMIA_CIRCOLARE:
          ApriMappa(details).SafeFireAndForget(false);
          break;
      }
    }

    async private Task ApriMappa(Prodotto_PartDetailsVM details) {
      if(currentBC.IsBusy)
        return;
      currentBC.IsBusy = true;
      // POI opens the collection-point map and the other POI type opens the circular-economy map,
      // each with the part's filter and the tab bar hidden.
      if(details.Type == PartDetailsType.POI) {
        MappaPoi map = new MappaPoi(MappeHome.TabMappeType.PUNTI_RACCOLTA, details.MapFilter);
        Shell.SetTabBarIsVisible(map, false);
        await Shell.Current.Navigation.PushAsync(map);
      }
      else {
        MappaPoi map = new MappaPoi(MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE, details.MapFilter);
        Shell.SetTabBarIsVisible(map, false);
        await Shell.Current.Navigation.PushAsync(map);
      }
      currentBC.IsBusy = false;
    }

    async private Task ApriCalendario(Prodotto_PartDetailsVM details) {
      if(currentBC.IsBusy)
        return;
      currentBC.IsBusy = true;

      // IsBusy is cleared only after the push finishes.
      Calendario cal = new Calendario();
      Shell.SetTabBarIsVisible(cal, false);
      await Shell.Current.Navigation.PushAsync(cal);

      currentBC.IsBusy = false;
    }
  }
}
