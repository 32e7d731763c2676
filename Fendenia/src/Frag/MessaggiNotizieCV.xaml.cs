/*
 * Shows the news-type communications stored in the Realm database as a list of MessaggioVM items
 * bound through a MessaggiVM binding context. The list is rebuilt from the database when the view
 * appears and whenever a "CommunicationsUpdated" message arrives through MessagingCenter.
 * Selecting an item marks it read in both the view model and the database, broadcasts
 * "CommunicationRead", and pushes a detail page. The selection handler is detached for the length
 * of that navigation.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using System.Threading.Tasks;
using Fendenia.ViewModel;
using Realms;
using Fendenia.Models.Db;
using Fendenia.Views;

namespace Fendenia.Frag
{
	public partial class MessaggiNotizieCV : BaseCV
    {		
        private const string TAG = nameof(MessaggiNotizieCV);

        MessaggiVM currentBC;

        public MessaggiNotizieCV()
		{
			InitializeComponent ();	

            currentBC = new MessaggiVM();
			BindingContext = currentBC;

			// Removing any earlier subscription under the same subscriber and message before
			// subscribing keeps a newly created view from stacking a second reload handler.
			MessagingCenter.Unsubscribe<string, int>("Messaging", "CommunicationsUpdated");
			MessagingCenter.Subscribe<string, int>("Messaging", "CommunicationsUpdated", (sender, arg) =>
			{
				Logger.Log(Logger.LogSeverity.DEBUG, TAG, $"MessagingCenter.Subscribe", $"Received MSG_COMMS_UPDATED from {sender}");
                LoadMessagesFromDb();
            });
        }
			
        public override void OnAppearing()
		{
			base.OnAppearing();
            LoadMessagesFromDb();
        }

		public override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        /// <summary>
        /// Keeps only NOTIZIA-type communications, newest first, maps each one to a fresh
        /// MessaggioVM and assigns the finished list in a single step.
        /// </summary>
        void LoadMessagesFromDb()
        {
			IRealmCollection<RlmCommunication> messages = RlmDb
												.getInstance()
												.All<RlmCommunication>()
												.Where(c => c.type == (int)RlmCommunication.COMM_TYPE.NOTIZIA)
												.OrderByDescending(c => c.date)
												.AsRealmCollection();
            
			// An empty result still assigns an empty list, so items from an earlier load are
			// cleared.
			if (messages == null || messages.Count == 0) 
            {
                currentBC.MessaggiList = new System.Collections.Generic.List<MessaggioVM>();
				return;
			}
            
            var listaMessaggi = new System.Collections.Generic.List<MessaggioVM>();

			foreach (RlmCommunication communication in messages)
            {
                string urlThumbnail = communication.thumbnailUrl;
                // Blank or whitespace-only URLs are replaced with fixed fallback image names, so
                // every item has an image source.
                if (string.IsNullOrWhiteSpace(urlThumbnail)) urlThumbnail = "zebra_mono_solid";
				
                string urlPhoto = communication.photoUrl;
                if (string.IsNullOrWhiteSpace(urlPhoto)) urlPhoto = "notizia_header";
				
                listaMessaggi.Add(new MessaggioVM()
                {
                    MsgId = communication.commId,
					Letto = communication.read,
					Argomento = communication.source,
				    Data = communication.date.ToLocalTime().ToString("d"),
					Titolo = communication.title,
					Testo = communication.htmlText,
					Anteprima = communication.plainText,
					urlFoto = urlPhoto,
					urlThumbnail = urlThumbnail,
				});
            }

            currentBC.MessaggiList = listaMessaggi;
        }

        /// <summary>
        /// Replaces the list with two hard-coded sample items that have no MsgId and bypasses the
        /// database.
        /// </summary>
        void LoadTestMessages()
        {
            currentBC.MessaggiList = new System.Collections.Generic.List<MessaggioVM>();

			currentBC.MessaggiList.Add(new MessaggioVM()
			{
			                           Letto = false,
			                           Argomento = "Corepla",
			                           Data = "12/01/2017",
			                           Titolo = "Titolo esempio",
			                           Testo ="Prova prova di scrittura " +
				                           "and url of an image that represents the monkey. " +
			"In addition, the class overrides the ToString method to return the Name property."
                });
			
			currentBC.MessaggiList.Add(new MessaggioVM()
			{
			                           Letto = true,
			                           Argomento = "Comieco",
			                           Data = "01/01/2018",
			                           Titolo = "Notizia fantastica",
			Testo = "Lallo " +
			"code defines a Monkey object that stores a name, location, and url of an image that " +
			"represents the monkey. In addition, the class overrides the ToString method to return the Name property. " +
			"Trolololo"
                });
        }

        void OnSelection(object sender, SelectionChangedEventArgs e)
        {
			MessaggioVM messaggio =  e.CurrentSelection.FirstOrDefault() as MessaggioVM;
            // Returns early when the selection is empty or is not a MessaggioVM.
            if (messaggio == null) return;

			messaggio.Letto = true;
            // Until NavToMessageDetail reattaches the handler after the push, further selections
            // cannot start a second navigation.
            lista_notizie.SelectionChanged -= OnSelection;
            RlmCommunication.SetCommReadState(messaggio.MsgId, true);
			Fendenia.Services.Messaging.SendMessage("CommunicationRead", 0);
            // The async navigation is started without awaiting it inside the event handler.
            NavToMessageDetail(messaggio).SafeFireAndForget();
        }

        async Task NavToMessageDetail(MessaggioVM messaggio)
        {
            // The handler is detached at this point, so clearing the selection does not re-enter
            // OnSelection, and the same item can be tapped again later.
            lista_notizie.SelectedItem = null;
			var detailPage = new NotizieDettaglio(messaggio);
			Shell.SetTabBarIsVisible(detailPage, false);
			await Shell.Current.Navigation.PushAsync(detailPage);
			lista_notizie.SelectionChanged += OnSelection;
        }



    }
}
