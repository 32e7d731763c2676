/*
 * Shows a summary of the chosen municipality and household and handles the final confirm step. The
 * constructor fills its own view model for display, makes its back command remove the root view's
 * last navigation step, and replaces the root view's proceed command. Proceeding saves a local
 * municipality record built from both inputs, then saves the customer, and finally moves to the
 * main page.
 */
using Fendenia.Utils;
using Fendenia.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Fendenia.Api.Output;
using Fendenia.Api.Input;
using Fendenia.Services;
using Fendenia.Models.Db;
using Fendenia.ViewModel;
using Fendenia.Models;

namespace Fendenia.Frag
{
    public partial class SelezioneComune_ResocontoCV : BaseCV
    {
        private const string TAG = "SelezioneComune_ResocontoCV";
        private SelezioneComune rootView;
        private SelezioneComuneVM rootViewBC;
        private SelezioneComune_RiepilogoVM currentBC;

        ApiMunicipality municipality;
        CivicoVM household;

        public SelezioneComune_ResocontoCV(SelezioneComune rootView, ApiMunicipality municipality, CivicoVM household)
        {
            InitializeComponent();
            this.rootView = rootView;
            rootViewBC = rootView.GetBindingContext();
            this.municipality = municipality;
            this.household = household;

            currentBC = new SelezioneComune_RiepilogoVM();
            currentBC.Municipality = municipality.name;
            currentBC.Address = household.StreetName;
            currentBC.Household = household.StreetNumber;
            currentBC.BackNavCmd = new Command<string>(val => { this.rootView.RemoveNavStep(); });
            // Overwrites the root's ProceedCmd, so proceeding from the root now runs this view's
            // save logic.
            rootViewBC.ProceedCmd = new Command<string>(val => { Nav_Procedi(); });
            BindingContext = currentBC;
        }

        void Nav_Procedi()
        {
            RlmMunicipality mun = Models.Db.RlmMunicipality.CopyMunicipality(municipality);
            // The copy takes the household's area id, while the parent fields below keep the
            // selected municipality's id and name.
            mun.municipalityId = household.AreaId;

            // Combines street and number, e.g. "Via Roma" and "12" give "Via Roma - 12".
            mun.name = household.StreetName+" - "+household.StreetNumber;
            mun.parentId = municipality.municipalityId;
            mun.parentName = municipality.name;
            mun.streetName = household.StreetName;
            mun.streetNumber = household.StreetNumber;
            mun.householdId = household.HouseholdId;

            RlmMunicipality.SaveMunicipality(mun);

            // Other parts learn of the new customer only if saving succeeds.
            if (RlmCustomer.SaveCustomer(municipality.customerId, municipality.customerName, municipality.areaLogoUrl))
            {
                Messaging.SendMessage("CustomerUpdated");
            }
            else
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Nav_Procedi", "saving customer");
            }
           // Runs after both saves whether or not the customer save failed.
           rootView.Nav_Procedi_Pagina_Principale();
        }

    }
}
