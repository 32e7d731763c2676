/*
 * Drives the calendar notification settings page. The constructor loads the stored calendar alarm
 * preferences and the calendar bins into a view model. Switch toggle handlers then save each
 * change and reschedule or clear alarms through a platform service. Each handler first compares
 * the new value with a stored previous value, so an event that repeats the saved value writes
 * nothing. GoBack and the back button share one IsBusy guard, so the page is popped once at a
 * time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioniNotifiche
    {
        private const string TAG = "ImpostazioniNotifiche";
        private readonly ImpostazioniNotificheVM bc;

        public ImpostazioniNotifiche()
        {
            InitializeComponent();

            bc = new ImpostazioniNotificheVM();
            BindingContext = bc;

            // The previous values are set before the bound values, so a Toggled event raised for
            // these same values returns early in the handlers.
            bc.CalNotifsPrevValue = PrefsHelper.GetCalendarAlarmsEnabled();
            bc.CalNotifsEnabled = bc.CalNotifsPrevValue;
            bc.CalNotifsPrecisePrevValue = PrefsHelper.GetCalendarAlarmsPrecise();
            bc.CalNotifsPrecise = bc.CalNotifsPrecisePrevValue;

            // Setup commands
            bc.GoBack = new AsyncCommand(GoBack, _ => !bc.IsBusy);

            SetupBinNotifs();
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
            // The hardware back button runs the same guarded GoBack without awaiting it.
            GoBack()
                .SafeFireAndForget(false);
        }


        /// <summary>
        /// Summary of calendar bins and their notif pref
        /// </summary>
        private void SetupBinNotifs()
        {
            // Only bins that are in the calendar and not disabled by the system are listed, sorted
            // by description.
            var bins = RlmDb.getInstance()
                .All<RlmBin>()
                .Where(b => b.inCalendar && !b.sysNotifDisabled)
                .OrderBy(b => b.desc)
                .AsRealmCollection();

            var binNotifs = new System.Collections.Generic.List<BinNotifVM>();
            // When no bin matches, Bins becomes an empty list rather than null.
            if (bins != null && bins.Count != 0)
            {
                foreach (var b in bins)
                {
                    var bn = new BinNotifVM
                    {
                        BinId = b.binId,
                        BinName = b.desc
                    };
                    bn.NotifPrevValue = b.notifEnabled;
                    bn.NotifEnabled = bn.NotifPrevValue;

                    binNotifs.Add(bn);
                }
            }

            bc.Bins = binNotifs;
        }


        private void NotifsToggled(object sender, ToggledEventArgs e)
        {
            var isEnabled = e.Value;
            if (bc.CalNotifsPrevValue == isEnabled) return;

            // The previous value is updated first, so a repeat of the same value is ignored.
            bc.CalNotifsPrevValue = isEnabled;
            PrefsHelper.SetCalendarAlarmsEnabled(isEnabled);

            var alarmUtils = DependencyService.Get<ICalendarAlarmUtils>();
            // Turning notifications on schedules every alarm, and turning them off clears them
            // all.
            if (isEnabled)
            {
                alarmUtils.ScheduleAllAlarms();
            }
            else
            {
                alarmUtils.ClearAllAlarms();
            }
        }


        private void NotifsPreciseToggled(object sender, ToggledEventArgs e)
        {
            var isPrecise = e.Value;
            if (bc.CalNotifsPrecisePrevValue == isPrecise) return;

            bc.CalNotifsPrecisePrevValue = isPrecise;
            PrefsHelper.SetCalendarAlarmsPrecise(isPrecise);

            var alarmUtils = DependencyService.Get<ICalendarAlarmUtils>();
            // A precision change reschedules only while calendar notifications are enabled.
            if (bc.CalNotifsEnabled) alarmUtils.ScheduleAllAlarms();
        }


        private void BinNotifsToggled(object sender, ToggledEventArgs e)
        {
            // Events from a switch whose binding context is not a bin row are ignored.
            if (!(((Switch) sender).BindingContext is BinNotifVM bvm)) return;

            var isEnabled = e.Value;
            if (bvm.NotifPrevValue == isEnabled) return;

            bvm.NotifPrevValue = isEnabled;
            // The bin's flag is saved in the database before all alarms are rescheduled.
            RlmBin.EnbaleBinAlarms(bvm.BinId, isEnabled);

            var alarmUtils = DependencyService.Get<ICalendarAlarmUtils>();
            alarmUtils.ScheduleAllAlarms();
        }


        /// <summary>
        /// Close page
        /// </summary>
        private async Task GoBack()
        {
            // IsBusy also disables the GoBack command through its can-execute check.
            if (bc.IsBusy) return;
            bc.IsBusy = true;

            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception e)
            {
                // A navigation failure is logged, and IsBusy is still reset, so going back can be
                // tried again.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(GoBack), $"{e}");
            }

            bc.IsBusy = false;
        }
    }
}
