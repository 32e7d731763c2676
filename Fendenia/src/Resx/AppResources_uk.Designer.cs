namespace Fendenia.Resx {
    using System;
    
    
    /// <summary>
    ///   Classe di risorse in grado di ricercare stringhe localizzate e simili in base al tipo.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources_uk {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_uk() {
        }
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fendenia.Resx.AppResources.uk", typeof(AppResources_uk).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite tramite questa classe di risorse sottoposta a binding rigoroso.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Test_Translate {
            get {
                return ResourceManager.GetString("Test-Translate", resourceCulture);
            }
        }
        
        internal static string AlertTypeError {
            get {
                return ResourceManager.GetString("AlertTypeError", resourceCulture);
            }
        }
        
        internal static string Errore {
            get {
                return ResourceManager.GetString("Errore", resourceCulture);
            }
        }
        
        internal static string AlertTypeAlert {
            get {
                return ResourceManager.GetString("AlertTypeAlert", resourceCulture);
            }
        }
        
        internal static string Salta {
            get {
                return ResourceManager.GetString("Salta", resourceCulture);
            }
        }
        
        internal static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        internal static string Cerca {
            get {
                return ResourceManager.GetString("Cerca", resourceCulture);
            }
        }
        
        internal static string Chiudi {
            get {
                return ResourceManager.GetString("Chiudi", resourceCulture);
            }
        }
        
        internal static string Invia {
            get {
                return ResourceManager.GetString("Invia", resourceCulture);
            }
        }
        
        internal static string NessunRisultatoTrovato {
            get {
                return ResourceManager.GetString("NessunRisultatoTrovato", resourceCulture);
            }
        }
        
        internal static string DatiNonDisponibili {
            get {
                return ResourceManager.GetString("DatiNonDisponibili", resourceCulture);
            }
        }
        
        internal static string ErroreSegnalazione {
            get {
                return ResourceManager.GetString("ErroreSegnalazione", resourceCulture);
            }
        }
        
        internal static string ErroreDati {
            get {
                return ResourceManager.GetString("ErroreDati", resourceCulture);
            }
        }
        
        internal static string ErrorePermessiPosizione {
            get {
                return ResourceManager.GetString("ErrorePermessiPosizione", resourceCulture);
            }
        }
        
        internal static string ImpostazioniLocalizzazione {
            get {
                return ResourceManager.GetString("ImpostazioniLocalizzazione", resourceCulture);
            }
        }
        
        internal static string SI {
            get {
                return ResourceManager.GetString("SI", resourceCulture);
            }
        }
        
        internal static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        internal static string TabCerca {
            get {
                return ResourceManager.GetString("TabCerca", resourceCulture);
            }
        }
        
        internal static string ShellCercaTitle {
            get {
                return ResourceManager.GetString("ShellCercaTitle", resourceCulture);
            }
        }
        
        internal static string TabComune {
            get {
                return ResourceManager.GetString("TabComune", resourceCulture);
            }
        }
        
        internal static string TabMappe {
            get {
                return ResourceManager.GetString("TabMappe", resourceCulture);
            }
        }
        
        internal static string TabMessaggi {
            get {
                return ResourceManager.GetString("TabMessaggi", resourceCulture);
            }
        }
        
        internal static string TabServizi {
            get {
                return ResourceManager.GetString("TabServizi", resourceCulture);
            }
        }
        
        internal static string BarcodeTit {
            get {
                return ResourceManager.GetString("BarcodeTit", resourceCulture);
            }
        }
        
        internal static string BarcodeTxt {
            get {
                return ResourceManager.GetString("BarcodeTxt", resourceCulture);
            }
        }
        
        internal static string TextTit {
            get {
                return ResourceManager.GetString("TextTit", resourceCulture);
            }
        }
        
        internal static string TextTxt {
            get {
                return ResourceManager.GetString("TextTxt", resourceCulture);
            }
        }
        
        internal static string SimboliTit {
            get {
                return ResourceManager.GetString("SimboliTit", resourceCulture);
            }
        }
        
        internal static string SimboliTxt {
            get {
                return ResourceManager.GetString("SimboliTxt", resourceCulture);
            }
        }
        
        internal static string MappaTit {
            get {
                return ResourceManager.GetString("MappaTit", resourceCulture);
            }
        }
        
        internal static string MappaTxt {
            get {
                return ResourceManager.GetString("MappaTxt", resourceCulture);
            }
        }
        
        internal static string ErroreInfoPage {
            get {
                return ResourceManager.GetString("ErroreInfoPage", resourceCulture);
            }
        }
        
        internal static string PlacesSearchPlaceholder {
            get {
                return ResourceManager.GetString("PlacesSearchPlaceholder", resourceCulture);
            }
        }
        
        internal static string ErroreGooglePlaces {
            get {
                return ResourceManager.GetString("ErroreGooglePlaces", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaComune {
            get {
                return ResourceManager.GetString("ErroreRicercaComune", resourceCulture);
            }
        }
        
        internal static string ComuneNonTrovato {
            get {
                return ResourceManager.GetString("ComuneNonTrovato", resourceCulture);
            }
        }
        
        internal static string LocalizzazioneObbligatoria {
            get {
                return ResourceManager.GetString("LocalizzazioneObbligatoria", resourceCulture);
            }
        }
        
        internal static string TrovaComune {
            get {
                return ResourceManager.GetString("TrovaComune", resourceCulture);
            }
        }
        
        internal static string TrovaComunePgTit {
            get {
                return ResourceManager.GetString("TrovaComunePgTit", resourceCulture);
            }
        }
        
        internal static string CercaArea {
            get {
                return ResourceManager.GetString("CercaArea", resourceCulture);
            }
        }
        
        internal static string Procedi {
            get {
                return ResourceManager.GetString("Procedi", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaZone {
            get {
                return ResourceManager.GetString("ErroreRicercaZone", resourceCulture);
            }
        }
        
        internal static string ErroreNessunaZona {
            get {
                return ResourceManager.GetString("ErroreNessunaZona", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaVie {
            get {
                return ResourceManager.GetString("ErroreRicercaVie", resourceCulture);
            }
        }
        
        internal static string CercaIndirizzo {
            get {
                return ResourceManager.GetString("CercaIndirizzo", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaCivici {
            get {
                return ResourceManager.GetString("ErroreRicercaCivici", resourceCulture);
            }
        }
        
        internal static string CercaCivico {
            get {
                return ResourceManager.GetString("CercaCivico", resourceCulture);
            }
        }
        
        internal static string BarcodeInquadraCustomer {
            get {
                return ResourceManager.GetString("BarcodeInquadraCustomer", resourceCulture);
            }
        }
        
        internal static string BarcodeInquadra {
            get {
                return ResourceManager.GetString("BarcodeInquadra", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaProdotto {
            get {
                return ResourceManager.GetString("ErroreRicercaProdotto", resourceCulture);
            }
        }
        
        internal static string PuntiMappa {
            get {
                return ResourceManager.GetString("PuntiMappa", resourceCulture);
            }
        }
        
        internal static string ExtraInfos {
            get {
                return ResourceManager.GetString("ExtraInfos", resourceCulture);
            }
        }
        
        internal static string ProdottoNonTrovato0 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato0", resourceCulture);
            }
        }
        
        internal static string ProdottoNonTrovato1 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato1", resourceCulture);
            }
        }
        
        internal static string ProdottoNonTrovato2 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato2", resourceCulture);
            }
        }
        
        internal static string ProdottoNonTrovato3 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato3", resourceCulture);
            }
        }
        
        internal static string ProdottoSegnala {
            get {
                return ResourceManager.GetString("ProdottoSegnala", resourceCulture);
            }
        }
        
        internal static string ProdottoSenzaMateriali0 {
            get {
                return ResourceManager.GetString("ProdottoSenzaMateriali0", resourceCulture);
            }
        }
        
        internal static string ProdottoNonGestito0 {
            get {
                return ResourceManager.GetString("ProdottoNonGestito0", resourceCulture);
            }
        }
        
        internal static string SuggerisciMateriali {
            get {
                return ResourceManager.GetString("SuggerisciMateriali", resourceCulture);
            }
        }
        
        internal static string AvvisamiAggiornamento {
            get {
                return ResourceManager.GetString("AvvisamiAggiornamento", resourceCulture);
            }
        }
        
        internal static string ErroreDatiSegnalazioneProdotto {
            get {
                return ResourceManager.GetString("ErroreDatiSegnalazioneProdotto", resourceCulture);
            }
        }
        
        internal static string CercaSimboliPlaceholder {
            get {
                return ResourceManager.GetString("CercaSimboliPlaceholder", resourceCulture);
            }
        }
        
        internal static string ErroreRicercaSimboli {
            get {
                return ResourceManager.GetString("ErroreRicercaSimboli", resourceCulture);
            }
        }
        
        internal static string PossibiliVarianti {
            get {
                return ResourceManager.GetString("PossibiliVarianti", resourceCulture);
            }
        }
        
        internal static string NavigaVerso {
            get {
                return ResourceManager.GetString("NavigaVerso", resourceCulture);
            }
        }
        
        internal static string PiuInfo {
            get {
                return ResourceManager.GetString("PiuInfo", resourceCulture);
            }
        }
        
        internal static string Comune {
            get {
                return ResourceManager.GetString("Comune", resourceCulture);
            }
        }
        
        internal static string Cambia {
            get {
                return ResourceManager.GetString("Cambia", resourceCulture);
            }
        }
        
        internal static string SondaggioWelcome {
            get {
                return ResourceManager.GetString("SondaggioWelcome", resourceCulture);
            }
        }
        
        internal static string SondaggioTxt {
            get {
                return ResourceManager.GetString("SondaggioTxt", resourceCulture);
            }
        }
        
        internal static string SondaggioBtn {
            get {
                return ResourceManager.GetString("SondaggioBtn", resourceCulture);
            }
        }
        
        internal static string ErrorePagineInformative {
            get {
                return ResourceManager.GetString("ErrorePagineInformative", resourceCulture);
            }
        }
        
        internal static string TitComuneNoniscritto {
            get {
                return ResourceManager.GetString("TitComuneNoniscritto", resourceCulture);
            }
        }
        
        internal static string LabelComuneNonIscritto {
            get {
                return ResourceManager.GetString("LabelComuneNonIscritto", resourceCulture);
            }
        }
        
        internal static string ServiziPgTit {
            get {
                return ResourceManager.GetString("ServiziPgTit", resourceCulture);
            }
        }
        
        internal static string Calendario {
            get {
                return ResourceManager.GetString("Calendario", resourceCulture);
            }
        }
        
        internal static string SegnalazioneAmbientale {
            get {
                return ResourceManager.GetString("SegnalazioneAmbientale", resourceCulture);
            }
        }
        
        internal static string CalendarioPgTit {
            get {
                return ResourceManager.GetString("CalendarioPgTit", resourceCulture);
            }
        }
        
        internal static string CalendarioRowToday {
            get {
                return ResourceManager.GetString("CalendarioRowToday", resourceCulture);
            }
        }
        
        internal static string CalendarioDal {
            get {
                return ResourceManager.GetString("CalendarioDal", resourceCulture);
            }
        }
        
        internal static string CalendarioAl {
            get {
                return ResourceManager.GetString("CalendarioAl", resourceCulture);
            }
        }
        
        internal static string CalendarioNoEvent {
            get {
                return ResourceManager.GetString("CalendarioNoEvent", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_1 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_1", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_2 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_2", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_3 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_3", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_4 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_4", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_5 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_5", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_6 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_6", resourceCulture);
            }
        }
        
        internal static string CalendarioEsposizione_7 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_7", resourceCulture);
            }
        }
        
        internal static string CosaSegnalare {
            get {
                return ResourceManager.GetString("CosaSegnalare", resourceCulture);
            }
        }
        
        internal static string SelezionaTipoIntervento {
            get {
                return ResourceManager.GetString("SelezionaTipoIntervento", resourceCulture);
            }
        }
        
        internal static string DescriviPoi {
            get {
                return ResourceManager.GetString("DescriviPoi", resourceCulture);
            }
        }
        
        internal static string DescriviDegrado {
            get {
                return ResourceManager.GetString("DescriviDegrado", resourceCulture);
            }
        }
        
        internal static string LocalizzazioneInCorso {
            get {
                return ResourceManager.GetString("LocalizzazioneInCorso", resourceCulture);
            }
        }
        
        internal static string PrecisioneLocalizzazione {
            get {
                return ResourceManager.GetString("PrecisioneLocalizzazione", resourceCulture);
            }
        }
        
        internal static string PrecisioneAlta {
            get {
                return ResourceManager.GetString("PrecisioneAlta", resourceCulture);
            }
        }
        
        internal static string PrecisioneMedia {
            get {
                return ResourceManager.GetString("PrecisioneMedia", resourceCulture);
            }
        }
        
        internal static string PrecisioneBassa {
            get {
                return ResourceManager.GetString("PrecisioneBassa", resourceCulture);
            }
        }
        
        internal static string PosizioneAcquisita {
            get {
                return ResourceManager.GetString("PosizioneAcquisita", resourceCulture);
            }
        }
        
        internal static string PosizioneNonAcquisita {
            get {
                return ResourceManager.GetString("PosizioneNonAcquisita", resourceCulture);
            }
        }
        
        internal static string RiprovaPosizione {
            get {
                return ResourceManager.GetString("RiprovaPosizione", resourceCulture);
            }
        }
        
        internal static string ErroreDatiSegnalazione {
            get {
                return ResourceManager.GetString("ErroreDatiSegnalazione", resourceCulture);
            }
        }
        
        internal static string Grazie {
            get {
                return ResourceManager.GetString("Grazie", resourceCulture);
            }
        }
        
        internal static string InvioRiuscito {
            get {
                return ResourceManager.GetString("InvioRiuscito", resourceCulture);
            }
        }
        
        internal static string LavoriamoCostantemente {
            get {
                return ResourceManager.GetString("LavoriamoCostantemente", resourceCulture);
            }
        }
        
        internal static string PoiMultiBin {
            get {
                return ResourceManager.GetString("PoiMultiBin", resourceCulture);
            }
        }
        
        internal static string PoiMultiBinUser {
            get {
                return ResourceManager.GetString("PoiMultiBinUser", resourceCulture);
            }
        }
        
        internal static string NotizieTit {
            get {
                return ResourceManager.GetString("NotizieTit", resourceCulture);
            }
        }
        
        internal static string AvvisiTit {
            get {
                return ResourceManager.GetString("AvvisiTit", resourceCulture);
            }
        }
        
        internal static string NotizieVuoto {
            get {
                return ResourceManager.GetString("NotizieVuoto", resourceCulture);
            }
        }
        
        internal static string AvvisiVuoto {
            get {
                return ResourceManager.GetString("AvvisiVuoto", resourceCulture);
            }
        }
        
        internal static string ImpostazioniTit {
            get {
                return ResourceManager.GetString("ImpostazioniTit", resourceCulture);
            }
        }
        
        internal static string ImpostazioniLingua {
            get {
                return ResourceManager.GetString("ImpostazioniLingua", resourceCulture);
            }
        }
        
        internal static string ImpostazioniLinguaCloseApp {
            get {
                return ResourceManager.GetString("ImpostazioniLinguaCloseApp", resourceCulture);
            }
        }
        
        internal static string ImpostazioniNotifiche {
            get {
                return ResourceManager.GetString("ImpostazioniNotifiche", resourceCulture);
            }
        }
        
        internal static string ImpostazioniPartner {
            get {
                return ResourceManager.GetString("ImpostazioniPartner", resourceCulture);
            }
        }
        
        internal static string ImpostazioniNotificheCalendario {
            get {
                return ResourceManager.GetString("ImpostazioniNotificheCalendario", resourceCulture);
            }
        }
        
        internal static string ImpostazioniNotifichePreciseCalendario {
            get {
                return ResourceManager.GetString("ImpostazioniNotifichePreciseCalendario", resourceCulture);
            }
        }
        
        internal static string SimboliAltro {
            get {
                return ResourceManager.GetString("SimboliAltro", resourceCulture);
            }
        }
        
        internal static string SimboliSelezionaForma {
            get {
                return ResourceManager.GetString("SimboliSelezionaForma", resourceCulture);
            }
        }
        
        internal static string notif_barcode_channel_name {
            get {
                return ResourceManager.GetString("notif_barcode_channel_name", resourceCulture);
            }
        }
        
        internal static string notif_barcode_channel_desc {
            get {
                return ResourceManager.GetString("notif_barcode_channel_desc", resourceCulture);
            }
        }
        
        internal static string notif_push_comm_channel_name {
            get {
                return ResourceManager.GetString("notif_push_comm_channel_name", resourceCulture);
            }
        }
        
        internal static string notif_push_comm_channel_desc {
            get {
                return ResourceManager.GetString("notif_push_comm_channel_desc", resourceCulture);
            }
        }
        
        internal static string notif_msg_channel_name {
            get {
                return ResourceManager.GetString("notif_msg_channel_name", resourceCulture);
            }
        }
        
        internal static string notif_msg_channel_desc {
            get {
                return ResourceManager.GetString("notif_msg_channel_desc", resourceCulture);
            }
        }
        
        internal static string notif_calendar_alarm_channel_name {
            get {
                return ResourceManager.GetString("notif_calendar_alarm_channel_name", resourceCulture);
            }
        }
        
        internal static string notif_calendar_alarm_channel_desc {
            get {
                return ResourceManager.GetString("notif_calendar_alarm_channel_desc", resourceCulture);
            }
        }
        
        internal static string notif_barcode_aggiornato {
            get {
                return ResourceManager.GetString("notif_barcode_aggiornato", resourceCulture);
            }
        }
        
        internal static string notif_push_comm_new {
            get {
                return ResourceManager.GetString("notif_push_comm_new", resourceCulture);
            }
        }
        
        internal static string notif_msg_new {
            get {
                return ResourceManager.GetString("notif_msg_new", resourceCulture);
            }
        }
        
        internal static string notif_msg {
            get {
                return ResourceManager.GetString("notif_msg", resourceCulture);
            }
        }
        
        internal static string notif_calendar_start_1 {
            get {
                return ResourceManager.GetString("notif_calendar_start_1", resourceCulture);
            }
        }
        
        internal static string notif_calendar_start_2 {
            get {
                return ResourceManager.GetString("notif_calendar_start_2", resourceCulture);
            }
        }
        
        internal static string notif_calendar_end {
            get {
                return ResourceManager.GetString("notif_calendar_end", resourceCulture);
            }
        }
        
        internal static string notif_calendar_special_1 {
            get {
                return ResourceManager.GetString("notif_calendar_special_1", resourceCulture);
            }
        }
        
        internal static string notif_calendar_special_2 {
            get {
                return ResourceManager.GetString("notif_calendar_special_2", resourceCulture);
            }
        }
        
        internal static string notif_calendar_special_3 {
            get {
                return ResourceManager.GetString("notif_calendar_special_3", resourceCulture);
            }
        }
        
        internal static string notif_calendar_special_4 {
            get {
                return ResourceManager.GetString("notif_calendar_special_4", resourceCulture);
            }
        }
        
        internal static string ServiziDedicati {
            get {
                return ResourceManager.GetString("ServiziDedicati", resourceCulture);
            }
        }
        
        internal static string MessaggiAvvisi {
            get {
                return ResourceManager.GetString("MessaggiAvvisi", resourceCulture);
            }
        }
        
        internal static string MessaggiNotizie {
            get {
                return ResourceManager.GetString("MessaggiNotizie", resourceCulture);
            }
        }
        
        internal static string ServiziCodiceNonValido {
            get {
                return ResourceManager.GetString("ServiziCodiceNonValido", resourceCulture);
            }
        }
        
        internal static string ServiziTornaFendenia {
            get {
                return ResourceManager.GetString("ServiziTornaFendenia", resourceCulture);
            }
        }
        
        internal static string ProdottoNonPertinente {
            get {
                return ResourceManager.GetString("ProdottoNonPertinente", resourceCulture);
            }
        }
        
        internal static string ProdottoNonPertinenteTxt1 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt1", resourceCulture);
            }
        }
        
        internal static string ProdottoNonPertinenteTxt2 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt2", resourceCulture);
            }
        }
        
        internal static string ProdottoNonPertinenteTxt3 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt3", resourceCulture);
            }
        }
        
        internal static string AccettoProseguo {
            get {
                return ResourceManager.GetString("AccettoProseguo", resourceCulture);
            }
        }
        
        internal static string CercaAreaPlaceholder {
            get {
                return ResourceManager.GetString("CercaAreaPlaceholder", resourceCulture);
            }
        }
        
        internal static string MapPuntiRaccoltaTooltip {
            get {
                return ResourceManager.GetString("MapPuntiRaccoltaTooltip", resourceCulture);
            }
        }
        
        internal static string MapGreenEcoTooltip {
            get {
                return ResourceManager.GetString("MapGreenEcoTooltip", resourceCulture);
            }
        }
        
        internal static string MonocoloTit {
            get {
                return ResourceManager.GetString("MonocoloTit", resourceCulture);
            }
        }
        
        internal static string MonocoloTitBeta {
            get {
                return ResourceManager.GetString("MonocoloTitBeta", resourceCulture);
            }
        }
        
        internal static string MonocoloIntro {
            get {
                return ResourceManager.GetString("MonocoloIntro", resourceCulture);
            }
        }
        
        internal static string MonocoloLoadingTitle {
            get {
                return ResourceManager.GetString("MonocoloLoadingTitle", resourceCulture);
            }
        }
        
        internal static string MonocoloAdExplanation {
            get {
                return ResourceManager.GetString("MonocoloAdExplanation", resourceCulture);
            }
        }
        
        internal static string MonocoloResultHint {
            get {
                return ResourceManager.GetString("MonocoloResultHint", resourceCulture);
            }
        }
        
        internal static string MonocoloNonTrovato {
            get {
                return ResourceManager.GetString("MonocoloNonTrovato", resourceCulture);
            }
        }
        
        internal static string MonocoloNonTrovatoHint {
            get {
                return ResourceManager.GetString("MonocoloNonTrovatoHint", resourceCulture);
            }
        }
        
        internal static string MonocoloNonTrovatoThanks {
            get {
                return ResourceManager.GetString("MonocoloNonTrovatoThanks", resourceCulture);
            }
        }
        
        internal static string MonocoloPrediction {
            get {
                return ResourceManager.GetString("MonocoloPrediction", resourceCulture);
            }
        }
        
        internal static string MonocoloRight {
            get {
                return ResourceManager.GetString("MonocoloRight", resourceCulture);
            }
        }
        
        internal static string MonocoloWrong {
            get {
                return ResourceManager.GetString("MonocoloWrong", resourceCulture);
            }
        }
        
        internal static string TitleUhOh {
            get {
                return ResourceManager.GetString("TitleUhOh", resourceCulture);
            }
        }
        
        internal static string CodiciRimuovi {
            get {
                return ResourceManager.GetString("CodiciRimuovi", resourceCulture);
            }
        }
        
        internal static string CodiciAggiungi {
            get {
                return ResourceManager.GetString("CodiciAggiungi", resourceCulture);
            }
        }
        
        internal static string CodiciScanTitolo {
            get {
                return ResourceManager.GetString("CodiciScanTitolo", resourceCulture);
            }
        }
        
        internal static string CodiciScanCodice {
            get {
                return ResourceManager.GetString("CodiciScanCodice", resourceCulture);
            }
        }
        
        internal static string CodiciScanScansiona {
            get {
                return ResourceManager.GetString("CodiciScanScansiona", resourceCulture);
            }
        }
        
        internal static string CodiciScanSalva {
            get {
                return ResourceManager.GetString("CodiciScanSalva", resourceCulture);
            }
        }
    }
}
