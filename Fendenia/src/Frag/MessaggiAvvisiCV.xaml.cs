/*
 * Shows the notices kept in the local Realm database, plus customer and municipality header data,
 * and opens a detail page when a notice is tapped. The constructor binds one MessaggiVM and
 * subscribes to "CommunicationsUpdated" so the list reloads when communications change.
 * OnAppearing refreshes the header fields and reloads the list. Selecting an item marks it read in
 * the view model and the database, sends "CommunicationRead", then pushes the detail page with the
 * selection handler detached until the push completes.
 */
using Fendenia.ViewModel;
using Fendenia.Views;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Realms;
using Xamarin.Forms;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;

namespace Fendenia.Frag
{
    public partial class MessaggiAvvisiCV : BaseCV
    {
		private const string TAG = nameof(MessaggiAvvisiCV);
		/// <summary>
		/// Single view model shared by every method here; it is replaced by nothing after the
		/// constructor, so the binding stays valid.
		/// </summary>
		MessaggiVM currentBC;
        
		public MessaggiAvvisiCV()
        {
            InitializeComponent();

            // Bind the data model, see also OnAppearing()
            currentBC = new MessaggiVM();
            BindingContext = currentBC;

			// Removing any earlier subscription under the same subscriber key first keeps one
			// handler, so a new instance of this view does not make the list reload twice.
			MessagingCenter.Unsubscribe<String, int>("Messaging", "CommunicationsUpdated");
			MessagingCenter.Subscribe<string, int>("Messaging", "CommunicationsUpdated", (sender, arg) =>
			{
				Logger.Log(Logger.LogSeverity.DEBUG, TAG, "MessagingCenter.Subscribe",
						"Received MSG_COMMS_UPDATED from " + sender);
				LoadMessagesFromDb();
			});
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Fill with data
            var customer = RlmCustomer.GetCustomer();
            // A customerId of 0 is treated the same as no customer, clearing the name and logo.
            if (customer != null && customer.customerId != 0)
			{
				currentBC.IsCustomer = true;
				currentBC.CustomerName = customer.name;
				currentBC.LogoUrl = customer.logo_url;
            }
			else
			{
				currentBC.IsCustomer = false;
				currentBC.CustomerName = null;
				currentBC.LogoUrl = null;
			}

			var municipality = RlmMunicipality.GetMunicipality();
			if (municipality is not null)
			{
				// With parentName "A" and name "B" the label becomes "A B"; without a parent it is
				// just "B".
				if (string.IsNullOrWhiteSpace(municipality.parentName))
				{
					this.currentBC.ComuneName = municipality.name;
				}
				else
				{
					this.currentBC.ComuneName = municipality.parentName + " " + municipality.name;
				}
			}
			this.LoadMessagesFromDb();
		}

        public override void OnDisappearing()
		{
			base.OnDisappearing();
        }

        private void LoadMessagesFromDb()
        {
			// Carico i messaggi dal database locale ordinati per data decrescente
            var allMessaggi = RlmDb.getInstance().All<RlmCommunication>().Where( c => c.type==(int)RlmCommunication.COMM_TYPE.AVVISO || 
                                                                              c.type==(int)RlmCommunication.COMM_TYPE.AVVISO_CON_FOTO)
                                                                     .OrderByDescending( c => c.date).AsRealmCollection();

            // An empty result still assigns a fresh empty list so previously shown notices
            // disappear.
            if (allMessaggi is null || allMessaggi.Count == 0)
			{
				currentBC.MessaggiList = new List<MessaggioVM>();
				return;
			}

			var messaggi = new List<MessaggioVM>();
			foreach (var avviso in allMessaggi)
            {
                // The date is converted to local time and formatted with the current culture's
                // short date pattern.
                var msg = new MessaggioVM { MsgId = avviso.commId,
                                            Letto = avviso.read,
                                            Argomento = avviso.source,
											Data = avviso.date.ToLocalTime().ToString("d"),
											Titolo = avviso.title,
											Testo = avviso.htmlText,
											Anteprima = avviso.plainText,
											urlFoto = avviso.photoUrl,
											urlThumbnail = avviso.thumbnailUrl };
				messaggi.Add(msg);
            }

			currentBC.MessaggiList = messaggi;
        }

		// * DETTAGLIO */
		private void OnSelection(object sender, SelectionChangedEventArgs e)
        {
			// Nothing to do if nothing is selected
			if ((e.CurrentSelection.FirstOrDefault() is not MessaggioVM avviso))
			{
				return;
			}
			// Updating the view model right away lets the list show the read state without
			// reloading from the database.
			avviso!.Letto = true;

			// Unregister the SelectionChanged event handler, otherwise the app
			// loops back there after NavToMessageDetail
			lista_avvisi.SelectionChanged -= OnSelection;

			RlmCommunication.SetCommReadState(avviso.MsgId, true);
			Services.Messaging.SendMessage("CommunicationRead", 0);

			// The selection handler is synchronous, so navigation runs without being awaited.
			NavToMessageDetail(avviso).SafeFireAndForget();
		}

		private async Task NavToMessageDetail(MessaggioVM messaggio)
		{
			// Unselect the item in the UI
			lista_avvisi.SelectedItem = null;

			AvvisiDettaglio avvisiDettaglio = new AvvisiDettaglio(messaggio);

			// Nascondo il tab bar per avere maggior spazio
			Shell.SetTabBarIsVisible(avvisiDettaglio, false);
			await Shell.Current.Navigation.PushAsync(avvisiDettaglio);

			// And restore the event handler
			lista_avvisi.SelectionChanged += OnSelection;
		}
    }
}
