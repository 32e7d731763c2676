/*
 * Android entry points for push messages and alarm broadcasts. When a new token arrives, the
 * messaging service stores it with the device id and re-registers the device. It dispatches each
 * incoming message by its numeric type: it shows barcode or text notifications, restarts the data
 * updater, shows communication notifications for synced tables, or clears the localization flag
 * and sends a follow-up message. The alarm receiver parses comma-separated calendar alarm ids from
 * its extras, processes them, and then calls EnableAlarms(false). The boot receiver calls
 * EnableAlarms(true) after the device boots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Firebase.Messaging;
using Fendenia.Droid.Utils.Notifications;
using Fendenia.Droid.Utils;
using Fendenia.Models.Pref;
using Fendenia.Services;
using Fendenia.Utils;
using static Fendenia.Utils.Logger;

namespace Fendenia.Droid.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FendeniaFirebaseMsgService : FirebaseMessagingService
    {
        private const string TAG = "FendeniaFirebaseMsgService";
        // Type codes matched against NotificationMessage.type in OnMessageReceived.
        private const int BARCODE_NOTIFICATION = 1;
        private const int TEXT_NOTIFICATION = 2;
        private const int CONNECTOR_RESET_NOTIFICATION = 3;
        private const int SYNC_TABLES_NOTIFICATION = 4;
        private const int RELOCALIZE_NOTIFICATION = 5;
        // Value sent in the "notif-type" entry of the outgoing relocalize message.
        private const int APP_AUTOMATIC_ACTION_NOTIFICATION = 4;

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            // The preferences are written before Register is called: the current device id, the
            // new token, and an emptied hub id.
            PrefsHelper.SetCurrDeviceUid(SystemUtils.DeviceUidAndroid);
            PrefsHelper.SetRegistrationGcmId(token);
            PrefsHelper.SetRegistrationHubId("");
            DeviceRegister.GetInstance().Register();
        }
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            // The message is built from the data payload; a type that matches no case is ignored.
            NotificationMessage notification_msg = new NotificationMessage(message.Data);

            switch (notification_msg.type)
            {
                case BARCODE_NOTIFICATION:
                    NotitifcationUtils.ShowBarcodeNotification(this, notification_msg);
                    break;

                case TEXT_NOTIFICATION:
                    NotitifcationUtils.ShowTextNotification(this, notification_msg);
                    break;

                case CONNECTOR_RESET_NOTIFICATION:
                    // Stop, mark the connector status false, then Start, so the updater restarts
                    // after the flag has been reset.
                    DataUpdater.GetInstance().Stop();
                    PrefsHelper.SetConnectorStatus(false);
                    DataUpdater.GetInstance().Start();
                    break;

                case SYNC_TABLES_NOTIFICATION:
                    SyncTables(notification_msg);
                    break;

                case RELOCALIZE_NOTIFICATION:
                    PrefsHelper.SetLocalizationStatus(false);
                    // Sending the follow-up is best effort; any exception is swallowed so the
                    // message callback never fails.
                    try
                    {
                        var data = new Dictionary<string, string>
                        {
                            { "notif-type", APP_AUTOMATIC_ACTION_NOTIFICATION.ToString() },
                            { "notif-param", "relocalize" }
                        };
                        Messaging.SendNotifMsg(data);
                    }
                    catch { }
                    break;
            }
        }
        // msg.text holds a comma-separated table list. For example, "users,Communications_v2"
        // shows one notification, because the check is a case-insensitive substring match; each
        // matching entry shows its own notification.
        private void SyncTables(NotificationMessage msg)
        {
            string tables = msg.text;
            if (string.IsNullOrWhiteSpace(tables))
                return;

            var tables_list = tables.Split(',').ToList();

            foreach (var table_name in tables_list)
            {
                if (string.IsNullOrWhiteSpace(table_name))
                    continue;

                if (table_name.ToLower().Contains("communications"))
                    NotitifcationUtils.ShowPushCommunicationNotification(this, msg);
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class FendeniaAlarmReceiver : BroadcastReceiver
    {
        private const string TAG = "FendeniaAlarmReceiver";
        public const string FENDENIA_ALARM_ID = "it.qualetor.fendenia.CALENDAR_ALARM";
        public const string FENDENIA_EXTRAS_ALARMS_CALENDARS_ID = "extras_calendar_alarm_ids";
        public override void OnReceive(Context context, Intent intent)
        {
            // The key literal equals FENDENIA_EXTRAS_ALARMS_CALENDARS_ID.
            string ids = intent.GetStringExtra("extras_calendar_alarm_ids");

            // Without ids, EnableAlarms(false) is called and nothing is processed; this also
            // covers broadcasts that carry no extra.
            if (string.IsNullOrWhiteSpace(ids))
            {
                CalendarAlarmsUtils.EnableAlarms(false);
                return;
            }

            // "3,7,12" becomes [3, 7, 12]; an empty or non-numeric entry makes int.Parse throw
            // here, before the try block below.
            List<int> id_list = ids
                .Split(',')
                .ToList()
                .Select(int.Parse)
                .ToList();

            if (id_list == null || id_list.Count == 0)                
                return;

            try
            {
                CalendarAlarmsUtils.ProcessAlarms(context, id_list);
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.ERROR, TAG, "OnReceive", ex.ToString());
            }
            finally
            {
                // Runs whether processing succeeds or throws; a failure is only logged.
                CalendarAlarmsUtils.EnableAlarms(false);
            }            
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class FendeniaBootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only the boot-completed action re-enables alarms.
            if (intent.Action.Equals(Intent.ActionBootCompleted))
                CalendarAlarmsUtils.EnableAlarms(true);            
        }
    }    
}
