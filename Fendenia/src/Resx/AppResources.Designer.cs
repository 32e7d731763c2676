namespace Fendenia.Resx {
    using System;
    
    
    /// <summary>
    ///   Classe di risorse fortemente tipizzata per la ricerca di stringhe localizzate e così via.
    /// </summary>
    // Risorse generate automaticamente per classe dalla classe StronglyTypedResourceBuilder
    // tramite un'utilità quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fendenia.Resx.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ConstMapping {
            get {
                return ResourceManager.GetString("ConstMapping", resourceCulture);
            }
        }
        
        public static string Test_Translate {
            get {
                return ResourceManager.GetString("Test-Translate", resourceCulture);
            }
        }
        
        public static string AlertTypeError {
            get {
                return ResourceManager.GetString("AlertTypeError", resourceCulture);
            }
        }
        
        public static string Errore {
            get {
                return ResourceManager.GetString("Errore", resourceCulture);
            }
        }
        
        public static string AlertTypeAlert {
            get {
                return ResourceManager.GetString("AlertTypeAlert", resourceCulture);
            }
        }
        
        public static string Salta {
            get {
                return ResourceManager.GetString("Salta", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string Cerca {
            get {
                return ResourceManager.GetString("Cerca", resourceCulture);
            }
        }
        
        public static string Chiudi {
            get {
                return ResourceManager.GetString("Chiudi", resourceCulture);
            }
        }
        
        public static string Invia {
            get {
                return ResourceManager.GetString("Invia", resourceCulture);
            }
        }
        
        public static string NessunRisultatoTrovato {
            get {
                return ResourceManager.GetString("NessunRisultatoTrovato", resourceCulture);
            }
        }
        
        public static string DatiNonDisponibili {
            get {
                return ResourceManager.GetString("DatiNonDisponibili", resourceCulture);
            }
        }
        
        public static string ErroreSegnalazione {
            get {
                return ResourceManager.GetString("ErroreSegnalazione", resourceCulture);
            }
        }
        
        public static string ErroreDati {
            get {
                return ResourceManager.GetString("ErroreDati", resourceCulture);
            }
        }
        
        public static string ErrorePermessiPosizione {
            get {
                return ResourceManager.GetString("ErrorePermessiPosizione", resourceCulture);
            }
        }
        
        public static string ImpostazioniLocalizzazione {
            get {
                return ResourceManager.GetString("ImpostazioniLocalizzazione", resourceCulture);
            }
        }
        
        public static string SI {
            get {
                return ResourceManager.GetString("SI", resourceCulture);
            }
        }
        
        public static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        public static string TabCerca {
            get {
                return ResourceManager.GetString("TabCerca", resourceCulture);
            }
        }
        
        public static string ShellCercaTitle {
            get {
                return ResourceManager.GetString("ShellCercaTitle", resourceCulture);
            }
        }
        
        public static string TabComune {
            get {
                return ResourceManager.GetString("TabComune", resourceCulture);
            }
        }
        
        public static string TabMappe {
            get {
                return ResourceManager.GetString("TabMappe", resourceCulture);
            }
        }
        
        public static string TabMessaggi {
            get {
                return ResourceManager.GetString("TabMessaggi", resourceCulture);
            }
        }
        
        public static string TabServizi {
            get {
                return ResourceManager.GetString("TabServizi", resourceCulture);
            }
        }
        
        public static string BarcodeTit {
            get {
                return ResourceManager.GetString("BarcodeTit", resourceCulture);
            }
        }
        
        public static string BarcodeTxt {
            get {
                return ResourceManager.GetString("BarcodeTxt", resourceCulture);
            }
        }
        
        public static string TextTit {
            get {
                return ResourceManager.GetString("TextTit", resourceCulture);
            }
        }
        
        public static string TextTxt {
            get {
                return ResourceManager.GetString("TextTxt", resourceCulture);
            }
        }
        
        public static string SimboliTit {
            get {
                return ResourceManager.GetString("SimboliTit", resourceCulture);
            }
        }
        
        public static string SimboliTxt {
            get {
                return ResourceManager.GetString("SimboliTxt", resourceCulture);
            }
        }
        
        public static string MappaTit {
            get {
                return ResourceManager.GetString("MappaTit", resourceCulture);
            }
        }
        
        public static string MappaTxt {
            get {
                return ResourceManager.GetString("MappaTxt", resourceCulture);
            }
        }
        
        public static string ErroreInfoPage {
            get {
                return ResourceManager.GetString("ErroreInfoPage", resourceCulture);
            }
        }
        
        public static string PlacesSearchPlaceholder {
            get {
                return ResourceManager.GetString("PlacesSearchPlaceholder", resourceCulture);
            }
        }
        
        public static string ErroreGooglePlaces {
            get {
                return ResourceManager.GetString("ErroreGooglePlaces", resourceCulture);
            }
        }
        
        public static string ErroreRicercaComune {
            get {
                return ResourceManager.GetString("ErroreRicercaComune", resourceCulture);
            }
        }
        
        public static string ComuneNonTrovato {
            get {
                return ResourceManager.GetString("ComuneNonTrovato", resourceCulture);
            }
        }
        
        public static string LocalizzazioneObbligatoria {
            get {
                return ResourceManager.GetString("LocalizzazioneObbligatoria", resourceCulture);
            }
        }
        
        public static string TrovaComune {
            get {
                return ResourceManager.GetString("TrovaComune", resourceCulture);
            }
        }
        
        public static string TrovaComunePgTit {
            get {
                return ResourceManager.GetString("TrovaComunePgTit", resourceCulture);
            }
        }
        
        public static string CercaArea {
            get {
                return ResourceManager.GetString("CercaArea", resourceCulture);
            }
        }
        
        public static string Procedi {
            get {
                return ResourceManager.GetString("Procedi", resourceCulture);
            }
        }
        
        public static string ErroreRicercaZone {
            get {
                return ResourceManager.GetString("ErroreRicercaZone", resourceCulture);
            }
        }
        
        public static string ErroreNessunaZona {
            get {
                return ResourceManager.GetString("ErroreNessunaZona", resourceCulture);
            }
        }
        
        public static string ErroreRicercaVie {
            get {
                return ResourceManager.GetString("ErroreRicercaVie", resourceCulture);
            }
        }
        
        public static string CercaIndirizzo {
            get {
                return ResourceManager.GetString("CercaIndirizzo", resourceCulture);
            }
        }
        
        public static string ErroreRicercaCivici {
            get {
                return ResourceManager.GetString("ErroreRicercaCivici", resourceCulture);
            }
        }
        
        public static string CercaCivico {
            get {
                return ResourceManager.GetString("CercaCivico", resourceCulture);
            }
        }
        
        public static string BarcodeInquadraCustomer {
            get {
                return ResourceManager.GetString("BarcodeInquadraCustomer", resourceCulture);
            }
        }
        
        public static string BarcodeInquadra {
            get {
                return ResourceManager.GetString("BarcodeInquadra", resourceCulture);
            }
        }
        
        public static string ErroreRicercaProdotto {
            get {
                return ResourceManager.GetString("ErroreRicercaProdotto", resourceCulture);
            }
        }
        
        public static string PuntiMappa {
            get {
                return ResourceManager.GetString("PuntiMappa", resourceCulture);
            }
        }
        
        public static string ExtraInfos {
            get {
                return ResourceManager.GetString("ExtraInfos", resourceCulture);
            }
        }
        
        public static string ProdottoNonTrovato0 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato0", resourceCulture);
            }
        }
        
        public static string ProdottoNonTrovato1 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato1", resourceCulture);
            }
        }
        
        public static string ProdottoNonTrovato2 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato2", resourceCulture);
            }
        }
        
        public static string ProdottoNonTrovato3 {
            get {
                return ResourceManager.GetString("ProdottoNonTrovato3", resourceCulture);
            }
        }
        
        public static string ProdottoSegnala {
            get {
                return ResourceManager.GetString("ProdottoSegnala", resourceCulture);
            }
        }
        
        public static string ProdottoSenzaMateriali0 {
            get {
                return ResourceManager.GetString("ProdottoSenzaMateriali0", resourceCulture);
            }
        }
        
        public static string ProdottoNonGestito0 {
            get {
                return ResourceManager.GetString("ProdottoNonGestito0", resourceCulture);
            }
        }
        
        public static string SuggerisciMateriali {
            get {
                return ResourceManager.GetString("SuggerisciMateriali", resourceCulture);
            }
        }
        
        public static string AvvisamiAggiornamento {
            get {
                return ResourceManager.GetString("AvvisamiAggiornamento", resourceCulture);
            }
        }
        
        public static string ErroreDatiSegnalazioneProdotto {
            get {
                return ResourceManager.GetString("ErroreDatiSegnalazioneProdotto", resourceCulture);
            }
        }
        
        public static string CercaSimboliPlaceholder {
            get {
                return ResourceManager.GetString("CercaSimboliPlaceholder", resourceCulture);
            }
        }
        
        public static string ErroreRicercaSimboli {
            get {
                return ResourceManager.GetString("ErroreRicercaSimboli", resourceCulture);
            }
        }
        
        public static string PossibiliVarianti {
            get {
                return ResourceManager.GetString("PossibiliVarianti", resourceCulture);
            }
        }
        
        public static string NavigaVerso {
            get {
                return ResourceManager.GetString("NavigaVerso", resourceCulture);
            }
        }
        
        public static string PiuInfo {
            get {
                return ResourceManager.GetString("PiuInfo", resourceCulture);
            }
        }
        
        public static string Comune {
            get {
                return ResourceManager.GetString("Comune", resourceCulture);
            }
        }
        
        public static string Cambia {
            get {
                return ResourceManager.GetString("Cambia", resourceCulture);
            }
        }
        
        public static string SondaggioWelcome {
            get {
                return ResourceManager.GetString("SondaggioWelcome", resourceCulture);
            }
        }
        
        public static string SondaggioTxt {
            get {
                return ResourceManager.GetString("SondaggioTxt", resourceCulture);
            }
        }
        
        public static string SondaggioContact1 {
            get {
                return ResourceManager.GetString("SondaggioContact1", resourceCulture);
            }
        }
        
        public static string SondaggioContact2 {
            get {
                return ResourceManager.GetString("SondaggioContact2", resourceCulture);
            }
        }
        
        public static string SondaggioContact3 {
            get {
                return ResourceManager.GetString("SondaggioContact3", resourceCulture);
            }
        }
        
        public static string SondaggioBtn {
            get {
                return ResourceManager.GetString("SondaggioBtn", resourceCulture);
            }
        }
        
        public static string ErrorePagineInformative {
            get {
                return ResourceManager.GetString("ErrorePagineInformative", resourceCulture);
            }
        }
        
        public static string TitComuneNoniscritto {
            get {
                return ResourceManager.GetString("TitComuneNoniscritto", resourceCulture);
            }
        }
        
        public static string LabelComuneNonIscritto {
            get {
                return ResourceManager.GetString("LabelComuneNonIscritto", resourceCulture);
            }
        }
        
        public static string ServiziPgTit {
            get {
                return ResourceManager.GetString("ServiziPgTit", resourceCulture);
            }
        }
        
        public static string Calendario {
            get {
                return ResourceManager.GetString("Calendario", resourceCulture);
            }
        }
        
        public static string SegnalazioneAmbientale {
            get {
                return ResourceManager.GetString("SegnalazioneAmbientale", resourceCulture);
            }
        }
        
        public static string CalendarioPgTit {
            get {
                return ResourceManager.GetString("CalendarioPgTit", resourceCulture);
            }
        }
        
        public static string CalendarioRowToday {
            get {
                return ResourceManager.GetString("CalendarioRowToday", resourceCulture);
            }
        }
        
        public static string CalendarioDal {
            get {
                return ResourceManager.GetString("CalendarioDal", resourceCulture);
            }
        }
        
        public static string CalendarioAl {
            get {
                return ResourceManager.GetString("CalendarioAl", resourceCulture);
            }
        }
        
        public static string CalendarioNoEvent {
            get {
                return ResourceManager.GetString("CalendarioNoEvent", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_1 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_1", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_2 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_2", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_3 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_3", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_4 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_4", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_5 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_5", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_6 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_6", resourceCulture);
            }
        }
        
        public static string CalendarioEsposizione_7 {
            get {
                return ResourceManager.GetString("CalendarioEsposizione_7", resourceCulture);
            }
        }
        
        public static string CosaSegnalare {
            get {
                return ResourceManager.GetString("CosaSegnalare", resourceCulture);
            }
        }
        
        public static string SelezionaTipoIntervento {
            get {
                return ResourceManager.GetString("SelezionaTipoIntervento", resourceCulture);
            }
        }
        
        public static string DescriviPoi {
            get {
                return ResourceManager.GetString("DescriviPoi", resourceCulture);
            }
        }
        
        public static string DescriviDegrado {
            get {
                return ResourceManager.GetString("DescriviDegrado", resourceCulture);
            }
        }
        
        public static string LocalizzazioneInCorso {
            get {
                return ResourceManager.GetString("LocalizzazioneInCorso", resourceCulture);
            }
        }
        
        public static string PrecisioneLocalizzazione {
            get {
                return ResourceManager.GetString("PrecisioneLocalizzazione", resourceCulture);
            }
        }
        
        public static string PrecisioneAlta {
            get {
                return ResourceManager.GetString("PrecisioneAlta", resourceCulture);
            }
        }
        
        public static string PrecisioneMedia {
            get {
                return ResourceManager.GetString("PrecisioneMedia", resourceCulture);
            }
        }
        
        public static string PrecisioneBassa {
            get {
                return ResourceManager.GetString("PrecisioneBassa", resourceCulture);
            }
        }
        
        public static string PosizioneAcquisita {
            get {
                return ResourceManager.GetString("PosizioneAcquisita", resourceCulture);
            }
        }
        
        public static string PosizioneNonAcquisita {
            get {
                return ResourceManager.GetString("PosizioneNonAcquisita", resourceCulture);
            }
        }
        
        public static string RiprovaPosizione {
            get {
                return ResourceManager.GetString("RiprovaPosizione", resourceCulture);
            }
        }
        
        public static string ErroreDatiSegnalazione {
            get {
                return ResourceManager.GetString("ErroreDatiSegnalazione", resourceCulture);
            }
        }
        
        public static string Grazie {
            get {
                return ResourceManager.GetString("Grazie", resourceCulture);
            }
        }
        
        public static string InvioRiuscito {
            get {
                return ResourceManager.GetString("InvioRiuscito", resourceCulture);
            }
        }
        
        public static string LavoriamoCostantemente {
            get {
                return ResourceManager.GetString("LavoriamoCostantemente", resourceCulture);
            }
        }
        
        public static string PoiMultiBin {
            get {
                return ResourceManager.GetString("PoiMultiBin", resourceCulture);
            }
        }
        
        public static string PoiMultiBinUser {
            get {
                return ResourceManager.GetString("PoiMultiBinUser", resourceCulture);
            }
        }
        
        public static string NotizieTit {
            get {
                return ResourceManager.GetString("NotizieTit", resourceCulture);
            }
        }
        
        public static string AvvisiTit {
            get {
                return ResourceManager.GetString("AvvisiTit", resourceCulture);
            }
        }
        
        public static string NotizieVuoto {
            get {
                return ResourceManager.GetString("NotizieVuoto", resourceCulture);
            }
        }
        
        public static string AvvisiVuoto {
            get {
                return ResourceManager.GetString("AvvisiVuoto", resourceCulture);
            }
        }
        
        public static string ImpostazioniTit {
            get {
                return ResourceManager.GetString("ImpostazioniTit", resourceCulture);
            }
        }
        
        public static string ImpostazioniLingua {
            get {
                return ResourceManager.GetString("ImpostazioniLingua", resourceCulture);
            }
        }
        
        public static string ImpostazioniLinguaCloseApp {
            get {
                return ResourceManager.GetString("ImpostazioniLinguaCloseApp", resourceCulture);
            }
        }
        
        public static string ImpostazioniNotifiche {
            get {
                return ResourceManager.GetString("ImpostazioniNotifiche", resourceCulture);
            }
        }
        
        public static string ImpostazioniPartner {
            get {
                return ResourceManager.GetString("ImpostazioniPartner", resourceCulture);
            }
        }
        
        public static string ImpostazioniNotificheCalendario {
            get {
                return ResourceManager.GetString("ImpostazioniNotificheCalendario", resourceCulture);
            }
        }
        
        public static string ImpostazioniNotifichePreciseCalendario {
            get {
                return ResourceManager.GetString("ImpostazioniNotifichePreciseCalendario", resourceCulture);
            }
        }
        
        public static string SimboliAltro {
            get {
                return ResourceManager.GetString("SimboliAltro", resourceCulture);
            }
        }
        
        public static string SimboliSelezionaForma {
            get {
                return ResourceManager.GetString("SimboliSelezionaForma", resourceCulture);
            }
        }
        
        public static string notif_barcode_channel_name {
            get {
                return ResourceManager.GetString("notif_barcode_channel_name", resourceCulture);
            }
        }
        
        public static string notif_barcode_channel_desc {
            get {
                return ResourceManager.GetString("notif_barcode_channel_desc", resourceCulture);
            }
        }
        
        public static string notif_push_comm_channel_name {
            get {
                return ResourceManager.GetString("notif_push_comm_channel_name", resourceCulture);
            }
        }
        
        public static string notif_push_comm_channel_desc {
            get {
                return ResourceManager.GetString("notif_push_comm_channel_desc", resourceCulture);
            }
        }
        
        public static string notif_msg_channel_name {
            get {
                return ResourceManager.GetString("notif_msg_channel_name", resourceCulture);
            }
        }
        
        public static string notif_msg_channel_desc {
            get {
                return ResourceManager.GetString("notif_msg_channel_desc", resourceCulture);
            }
        }
        
        public static string notif_calendar_alarm_channel_name {
            get {
                return ResourceManager.GetString("notif_calendar_alarm_channel_name", resourceCulture);
            }
        }
        
        public static string notif_calendar_alarm_channel_desc {
            get {
                return ResourceManager.GetString("notif_calendar_alarm_channel_desc", resourceCulture);
            }
        }
        
        public static string notif_barcode_aggiornato {
            get {
                return ResourceManager.GetString("notif_barcode_aggiornato", resourceCulture);
            }
        }
        
        public static string notif_push_comm_new {
            get {
                return ResourceManager.GetString("notif_push_comm_new", resourceCulture);
            }
        }
        
        public static string notif_msg_new {
            get {
                return ResourceManager.GetString("notif_msg_new", resourceCulture);
            }
        }
        
        public static string notif_msg {
            get {
                return ResourceManager.GetString("notif_msg", resourceCulture);
            }
        }
        
        public static string notif_calendar_start_1 {
            get {
                return ResourceManager.GetString("notif_calendar_start_1", resourceCulture);
            }
        }
        
        public static string notif_calendar_start_2 {
            get {
                return ResourceManager.GetString("notif_calendar_start_2", resourceCulture);
            }
        }
        
        public static string notif_calendar_end {
            get {
                return ResourceManager.GetString("notif_calendar_end", resourceCulture);
            }
        }
        
        public static string notif_calendar_special_1 {
            get {
                return ResourceManager.GetString("notif_calendar_special_1", resourceCulture);
            }
        }
        
        public static string notif_calendar_special_2 {
            get {
                return ResourceManager.GetString("notif_calendar_special_2", resourceCulture);
            }
        }
        
        public static string notif_calendar_special_3 {
            get {
                return ResourceManager.GetString("notif_calendar_special_3", resourceCulture);
            }
        }
        
        public static string notif_calendar_special_4 {
            get {
                return ResourceManager.GetString("notif_calendar_special_4", resourceCulture);
            }
        }
        
        public static string ServiziDedicati {
            get {
                return ResourceManager.GetString("ServiziDedicati", resourceCulture);
            }
        }
        
        public static string MessaggiAvvisi {
            get {
                return ResourceManager.GetString("MessaggiAvvisi", resourceCulture);
            }
        }
        
        public static string MessaggiNotizie {
            get {
                return ResourceManager.GetString("MessaggiNotizie", resourceCulture);
            }
        }
        
        public static string ServiziCodiceNonValido {
            get {
                return ResourceManager.GetString("ServiziCodiceNonValido", resourceCulture);
            }
        }
        
        public static string ServiziTornaFendenia {
            get {
                return ResourceManager.GetString("ServiziTornaFendenia", resourceCulture);
            }
        }
        
        public static string ProdottoNonPertinente {
            get {
                return ResourceManager.GetString("ProdottoNonPertinente", resourceCulture);
            }
        }
        
        public static string ProdottoNonPertinenteTxt1 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt1", resourceCulture);
            }
        }
        
        public static string ProdottoNonPertinenteTxt2 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt2", resourceCulture);
            }
        }
        
        public static string ProdottoNonPertinenteTxt3 {
            get {
                return ResourceManager.GetString("ProdottoNonPertinenteTxt3", resourceCulture);
            }
        }
        
        public static string AccettoProseguo {
            get {
                return ResourceManager.GetString("AccettoProseguo", resourceCulture);
            }
        }
        
        public static string CercaAreaPlaceholder {
            get {
                return ResourceManager.GetString("CercaAreaPlaceholder", resourceCulture);
            }
        }
        
        public static string MapPuntiRaccoltaTooltip {
            get {
                return ResourceManager.GetString("MapPuntiRaccoltaTooltip", resourceCulture);
            }
        }
        
        public static string MapGreenEcoTooltip {
            get {
                return ResourceManager.GetString("MapGreenEcoTooltip", resourceCulture);
            }
        }
        
        public static string MonocoloTit {
            get {
                return ResourceManager.GetString("MonocoloTit", resourceCulture);
            }
        }
        
        public static string MonocoloTitBeta {
            get {
                return ResourceManager.GetString("MonocoloTitBeta", resourceCulture);
            }
        }
        
        public static string MonocoloIntro {
            get {
                return ResourceManager.GetString("MonocoloIntro", resourceCulture);
            }
        }
        
        public static string MonocoloLoadingTitle {
            get {
                return ResourceManager.GetString("MonocoloLoadingTitle", resourceCulture);
            }
        }
        
        public static string MonocoloAdExplanation {
            get {
                return ResourceManager.GetString("MonocoloAdExplanation", resourceCulture);
            }
        }
        
        public static string MonocoloResultHint {
            get {
                return ResourceManager.GetString("MonocoloResultHint", resourceCulture);
            }
        }
        
        public static string MonocoloNonTrovato {
            get {
                return ResourceManager.GetString("MonocoloNonTrovato", resourceCulture);
            }
        }
        
        public static string MonocoloNonTrovatoHint {
            get {
                return ResourceManager.GetString("MonocoloNonTrovatoHint", resourceCulture);
            }
        }
        
        public static string MonocoloNonTrovatoThanks {
            get {
                return ResourceManager.GetString("MonocoloNonTrovatoThanks", resourceCulture);
            }
        }
        
        public static string MonocoloPrediction {
            get {
                return ResourceManager.GetString("MonocoloPrediction", resourceCulture);
            }
        }
        
        public static string MonocoloRight {
            get {
                return ResourceManager.GetString("MonocoloRight", resourceCulture);
            }
        }
        
        public static string MonocoloWrong {
            get {
                return ResourceManager.GetString("MonocoloWrong", resourceCulture);
            }
        }
        
        public static string TitleUhOh {
            get {
                return ResourceManager.GetString("TitleUhOh", resourceCulture);
            }
        }
        
        public static string CodiciRimuovi {
            get {
                return ResourceManager.GetString("CodiciRimuovi", resourceCulture);
            }
        }
        
        public static string CodiciAggiungi {
            get {
                return ResourceManager.GetString("CodiciAggiungi", resourceCulture);
            }
        }
        
        public static string CodiciScanTitolo {
            get {
                return ResourceManager.GetString("CodiciScanTitolo", resourceCulture);
            }
        }
        
        public static string CodiciScanCodice {
            get {
                return ResourceManager.GetString("CodiciScanCodice", resourceCulture);
            }
        }
        
        public static string CodiciScanScansiona {
            get {
                return ResourceManager.GetString("CodiciScanScansiona", resourceCulture);
            }
        }
        
        public static string CodiciScanSalva {
            get {
                return ResourceManager.GetString("CodiciScanSalva", resourceCulture);
            }
        }
        
        public static string ScorriVersoSinistra {
            get {
                return ResourceManager.GetString("ScorriVersoSinistra", resourceCulture);
            }
        }
        
        public static string PremiPerCercareComune {
            get {
                return ResourceManager.GetString("PremiPerCercareComune", resourceCulture);
            }
        }
        
        public static string LoadingMappa {
            get {
                return ResourceManager.GetString("LoadingMappa", resourceCulture);
            }
        }
        
        public static string MaggioriInformazioni {
            get {
                return ResourceManager.GetString("MaggioriInformazioni", resourceCulture);
            }
        }
        
        public static string SvuotaCasellaRicerca {
            get {
                return ResourceManager.GetString("SvuotaCasellaRicerca", resourceCulture);
            }
        }
        
        public static string TornaIndietro {
            get {
                return ResourceManager.GetString("TornaIndietro", resourceCulture);
            }
        }
        
        public static string InformazioniSuFendenia {
            get {
                return ResourceManager.GetString("InformazioniSuFendenia", resourceCulture);
            }
        }
        
        public static string ApriFiltriMappa {
            get {
                return ResourceManager.GetString("ApriFiltriMappa", resourceCulture);
            }
        }
        
        public static string TastoSegnalaUnPOI {
            get {
                return ResourceManager.GetString("TastoSegnalaUnPOI", resourceCulture);
            }
        }
        
        public static string ChiudiFiltriMappa {
            get {
                return ResourceManager.GetString("ChiudiFiltriMappa", resourceCulture);
            }
        }
        
        public static string SelezionaPerAttivareFiltro {
            get {
                return ResourceManager.GetString("SelezionaPerAttivareFiltro", resourceCulture);
            }
        }
        
        public static string SelezionaPerDisattivareFiltro {
            get {
                return ResourceManager.GetString("SelezionaPerDisattivareFiltro", resourceCulture);
            }
        }
        
        public static string PremiPerCambiareScheda {
            get {
                return ResourceManager.GetString("PremiPerCambiareScheda", resourceCulture);
            }
        }
        
        public static string SchedaAttiva {
            get {
                return ResourceManager.GetString("SchedaAttiva", resourceCulture);
            }
        }
        
        public static string PassaSettimanaPrecedente {
            get {
                return ResourceManager.GetString("PassaSettimanaPrecedente", resourceCulture);
            }
        }
        
        public static string PassaSettimanaSuccessiva {
            get {
                return ResourceManager.GetString("PassaSettimanaSuccessiva", resourceCulture);
            }
        }
        
        public static string CambiaFormaSelezionata {
            get {
                return ResourceManager.GetString("CambiaFormaSelezionata", resourceCulture);
            }
        }
        
        public static string CercaSimboloTriangolare {
            get {
                return ResourceManager.GetString("CercaSimboloTriangolare", resourceCulture);
            }
        }
        
        public static string CercaSimboloRettangolare {
            get {
                return ResourceManager.GetString("CercaSimboloRettangolare", resourceCulture);
            }
        }
        
        public static string CercaSimboloEsagonale {
            get {
                return ResourceManager.GetString("CercaSimboloEsagonale", resourceCulture);
            }
        }
        
        public static string CercaSimboloRotondo {
            get {
                return ResourceManager.GetString("CercaSimboloRotondo", resourceCulture);
            }
        }
        
        public static string CercaSimboloAltro {
            get {
                return ResourceManager.GetString("CercaSimboloAltro", resourceCulture);
            }
        }
        
        public static string CercaDescrizione {
            get {
                return ResourceManager.GetString("CercaDescrizione", resourceCulture);
            }
        }
        
        public static string SegnalaModifica {
            get {
                return ResourceManager.GetString("SegnalaModifica", resourceCulture);
            }
        }
        
        public static string SegnalaErrore {
            get {
                return ResourceManager.GetString("SegnalaErrore", resourceCulture);
            }
        }
        
        public static string InviaUnaFoto {
            get {
                return ResourceManager.GetString("InviaUnaFoto", resourceCulture);
            }
        }
        
        public static string ScattaUnaFoto {
            get {
                return ResourceManager.GetString("ScattaUnaFoto", resourceCulture);
            }
        }
        
        public static string EspandiElemento {
            get {
                return ResourceManager.GetString("EspandiElemento", resourceCulture);
            }
        }
    }
}
