/*
 * Mirrors the app's upcoming Realm calendar entries into a local calendar in the Android calendar
 * provider and manages reminders on those events. CreateCalendar inserts the calendar and stores
 * its row id in preferences. Every event and reminder method reads that id back and returns
 * quietly when it is missing or when write permission is lacking. AddCalendarEvents writes each
 * inserted event's provider id onto its Realm entry as sysCalEventId, which the alarm methods
 * later use to attach reminders, so events must be added before alarms. The Async variants run the
 * same work on a thread pool task and return at once.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Database;
using Android.Content.PM;
using AndroidX.Core.Content;
using Fendenia.Utils;
using Fendenia.Models.Pref;
using Fendenia.Models.Db;
using System.Threading.Tasks;
using System.Collections.Generic;
using Java.Util;
using Realms;
using Uri = Android.Net.Uri;

namespace Fendenia.Droid.Utils
{
    public class CalendarContentProvider
    {
        private const string TAG = "CalendarContentProvider";
        private static Uri CALENDAR_URI = CalendarContract.Calendars.ContentUri;
        private const string CALENDAR_ACCOUNT_NAME = "Fendenia";
        private const string CALENDAR_NAME = "Fendenia";

        /// <summary>
        /// Both read and write permission are required; if either is missing the result is false.
        /// </summary>
        public static Boolean HasCalendarPermission(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);
            Permission readPerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.ReadCalendar);

            if (writePerm == Permission.Granted && readPerm == Permission.Granted) {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns false without write permission or when the insert fails. On success, the new
        /// calendar's row id becomes the stored calendar id.
        /// </summary>
        public static Boolean CreateCalendar(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return false;
            }

            // delete previous calendar
            DeleteCalendar(ctx);

            // create new calendar
            try
            {
                // Any failure here, including a null URI from Insert, is logged and reported as
                // false.
                ContentResolver cr = ctx.ContentResolver;
                ContentValues values = BuildCalendarContentValues();
                Uri uri = BuildCalendarUri();
                // The insert goes through the sync-adapter URI, because the provider accepts new
                // calendars only from a sync adapter. The last segment of the returned URI is the
                // row id.
                PrefsHelper.SetSystemCalendarId(cr.Insert(uri, values).LastPathSegment);
            } catch (Exception ex) {
                Logger.Log(Logger.LogSeverity.Error, TAG, "CreateCalendar", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The task is fire-and-forget and not awaited, so callers cannot tell when the deletion
        /// finishes.
        /// </summary>
        public static void DeleteCalendarAsync(Context ctx)
        {
            Task.Run(() =>
            {
                DeleteCalendar(ctx);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes every calendar whose display name starts with CALENDAR_NAME. This covers names
        /// that BuildCalendarName extends with municipality parts.
        /// </summary>
        public static void DeleteCalendar(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }    

            try
            {
                // reset stored calendar id
                PrefsHelper.SetSystemCalendarId(null);

                // get calendars with prefix FENDENIA
                ContentResolver cr = ctx.ContentResolver;
                // The stored id is already cleared at this point, even if no calendar is found or
                // a delete fails.
                var calendarIds = GetCalendarIds(ctx, CALENDAR_NAME);
                if (calendarIds == null || calendarIds.Count <= 0)
                {
                    return;
                }

                foreach (var item in calendarIds)
                {
                    // Each id is appended to the same sync-adapter URI that was used for creation.
                    Uri calendarUri = ContentUris.WithAppendedId(BuildCalendarUri(), long.Parse(item));
                    cr.Delete(calendarUri, null, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, TAG, "DeleteCalendar", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes all events of the stored calendar in a single delete. There is no catch, so
        /// provider errors reach the caller.
        /// </summary>
        public static void DeleteCalendarEvents(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }
            ContentResolver cr = ctx.ContentResolver;
            string whereClause = "(calendar_id = ?)";
            string[] selectionArgs = new string[] { calendarId };
            cr.Delete(CalendarContract.Events.ContentUri, whereClause, selectionArgs);
        }

        public static void AddCalendarEventsAsync(Context ctx)
        {
            Task.Run(() =>
            {
                AddCalendarEvents(ctx);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds the calendar's events: existing ones are deleted, then each Realm entry ending
        /// now or later is inserted in start order. Reminders are added when the global alarm
        /// preference is on.
        /// </summary>
        public static void AddCalendarEvents(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);
            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }

            // delete previous calendar events
            DeleteCalendarEvents(ctx);

            // add new calendar events
            var enableAlarms = PrefsHelper.GetCalendarAlarmsEnabled();
            var currentDate  = DateTimeOffset.Now;
            var realm        = RlmDb.getInstance();
            // The end >= now filter keeps events already in progress, while an entry that ended
            // earlier is not mirrored.
            var realmEvents  = realm.All<RlmCalendarEntry>().Where(e => e.end >= currentDate).OrderBy(c => c.start).AsRealmCollection();

            // add events
            using (var trans = realm.BeginWrite())
            {
                // The write transaction is needed because AddCalendarEntry assigns sysCalEventId
                // on managed Realm objects. It commits once after all entries. A failure in one
                // entry is caught inside AddCalendarEntry, so the remaining entries are still
                // added.
                foreach (var realmEvent in realmEvents) {
                    AddCalendarEntry(ctx, calendarId, realmEvent, enableAlarms);
                }
                // Commit persists the provider ids on the entries; disposing the transaction
                // without commit would discard them.
                trans.Commit();
            }
        }

        public static void DeleteCalendarAlarmsAsync(Context ctx)
        {
            Task.Run(() =>
            {
                DeleteCalendarAlarms(ctx);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes reminders from every event the provider lists under the stored calendar, with
        /// one delete per event id. There is no catch, so provider errors reach the caller.
        /// </summary>
        public static void DeleteCalendarAlarms(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }

            var eventIds = GetCalendarEventIds(ctx, calendarId);
            if (eventIds == null || eventIds.Count <= 0)
            {
                return;
            }
            var cr = ctx.ContentResolver;
            string whereClause = "(event_id = ?)";

            // One argument array is reused, and its single slot is overwritten for each event id.
            string[] selectionArgs = new string[] { "" };
            foreach (var id in eventIds)
            {
                selectionArgs[0] = id;
                cr.Delete(CalendarContract.Reminders.ContentUri, whereClause, selectionArgs);
            }
        }

        public static void AddCalendarAlarmsAsync(Context ctx)
        {
            Task.Run(() =>
            {
                AddCalendarAlarms(ctx);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Re-attaches reminders to all current events. Reminders are removed first so repeated
        /// calls do not stack duplicates. When alarms are disabled the method stops after the
        /// removal, which leaves events without reminders.
        /// </summary>
        public static void AddCalendarAlarms(Context ctx)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }

            // remove current alarms for events
            DeleteCalendarAlarms(ctx);

            if (!PrefsHelper.GetCalendarAlarmsEnabled())
            {
                return;
            }

            // add new alarms for events
            var realm = RlmDb.getInstance();
            var currentDate = DateTimeOffset.Now;
            // Entries still carry sysCalEventId from AddCalendarEvents, and AddCalendarEntryAlarm
            // skips any entry without one.
            var realmEvents = realm.All<RlmCalendarEntry>().Where(e => e.end >= currentDate).AsRealmCollection();

            foreach (var realmEvent in realmEvents)
            {
                AddCalendarEntryAlarm(ctx, realmEvent);
            }
        }

        public static void DeleteCalendarAlarmsAsync(Context ctx, int binId)
        {
            Task.Run(() =>
            {
                DeleteCalendarAlarms(ctx, binId);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Event ids come from this bin's Realm entries rather than from the provider, so only
        /// events already mirrored for that bin are matched. Each delete is caught and logged on
        /// its own, so one failure does not stop the rest.
        /// </summary>
        public static void DeleteCalendarAlarms(Context ctx, int binId)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }

            var eventIds = GetCalendarEventIdsBin(binId);
            if (eventIds == null || eventIds.Count <= 0)
            {
                return;
            }
            ContentResolver cr = ctx.ContentResolver;
            string whereClause = "(event_id = ?)";
            string[] selectionArgs = new string[] { "" };

            foreach (var id in eventIds)
            {
                selectionArgs[0] = id;
                try
                {
                    cr.Delete(CalendarContract.Reminders.ContentUri, whereClause, selectionArgs);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, TAG, "DeleteCalendarAlarms", ex.ToString());
                }
            }
        }

        public static void AddCalendarAlarmsAsync(Context ctx, int binId)
        {
            Task.Run(() =>
            {
                AddCalendarAlarms(ctx, binId);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Here the enabled check comes before the removal, so with alarms off the bin's existing
        /// reminders are left in place.
        /// </summary>
        public static void AddCalendarAlarms(Context ctx, int binId)
        {
            Permission writePerm = ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteCalendar);

            if (writePerm != Permission.Granted)
            {
                return;
            }

            string calendarId = PrefsHelper.GetSystemCalendarId();
            if (string.IsNullOrWhiteSpace(calendarId))
            {
                return;
            }

            if (!PrefsHelper.GetCalendarAlarmsEnabled()) {
                return;
            }

            // remove current alarms for events
            DeleteCalendarAlarms(ctx, binId);

            // add new alarms for events
            var realm       = RlmDb.getInstance();
            var currentDate = DateTimeOffset.Now;
            // Uses the same filter as GetCalendarEventIdsBin: entries ending now or later with a
            // matching binId.
            var realmEvents = realm.All<RlmCalendarEntry>().Where(e => e.end >= currentDate && e.binId == binId).AsRealmCollection();

            foreach (var realmEvent in realmEvents)
            {
                AddCalendarEntryAlarm(ctx, realmEvent);
            }
        }

        // build name: FENDENIA > [PARENT_MUNICIPALITY] > [MUNICIPALITY]
        private static string BuildCalendarName()
        {
            // A parent "North" and a name "Town" give CALENDAR_NAME + " > North > Town". A blank
            // part is left out, and when both are blank the result is CALENDAR_NAME alone. The
            // result always starts with CALENDAR_NAME, which GetCalendarIds relies on to find the
            // calendar again.
            var municipality    = RlmMunicipality.GetMunicipality();
            var municipalityName = municipality.name;
            var parentName       = municipality.parentName;
            string calendarName  = CALENDAR_NAME;

            if (!string.IsNullOrWhiteSpace(parentName))
            {
                calendarName = calendarName + " > " + parentName;
            }
            if (!string.IsNullOrWhiteSpace(municipalityName))
            {
                calendarName = calendarName + " > " + municipalityName;
            }

            return calendarName;
        }

        // build calendar uri
        private static Uri BuildCalendarUri()
        {
            // Marks the request as coming from a sync adapter for the local account named
            // CALENDAR_ACCOUNT_NAME. The provider expects the account name and type together with
            // that flag.
            return CALENDAR_URI.BuildUpon()
                .AppendQueryParameter(CalendarContract.CallerIsSyncadapter, "true")
                .AppendQueryParameter(CalendarContract.Calendars.InterfaceConsts.AccountName, CALENDAR_ACCOUNT_NAME)
                .AppendQueryParameter(CalendarContract.Calendars.InterfaceConsts.AccountType, CalendarContract.AccountTypeLocal)
                .Build();
        }

        // build content values for calendar
        private static ContentValues BuildCalendarContentValues()
        {
            ContentValues values = new ContentValues();
            values.Put(CalendarContract.Calendars.InterfaceConsts.AccountName, CALENDAR_ACCOUNT_NAME);
            values.Put(CalendarContract.Calendars.InterfaceConsts.AccountType, CalendarContract.AccountTypeLocal);
            // Name is the plain CALENDAR_NAME, while the display name carries the municipality
            // parts. GetCalendarIds matches on the display name.
            values.Put(CalendarContract.Calendars.InterfaceConsts.Name, CALENDAR_NAME);
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName, BuildCalendarName());
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarColor, 10798649);
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarAccessLevel, (int)CalendarAccess.Owner);
            values.Put(CalendarContract.Calendars.InterfaceConsts.OwnerAccount, CALENDAR_NAME);
            // The value is the numeric method codes joined with commas.
            values.Put(CalendarContract.Calendars.InterfaceConsts.AllowedReminders, ((int)RemindersMethod.Default).ToString() + "," + ((int)RemindersMethod.Alarm).ToString() + "," + ((int)RemindersMethod.Alert).ToString());
            // Visible set to 1 shows the calendar's events, and SyncEvents set to 1 keeps them
            // stored on the device.
            values.Put(CalendarContract.Calendars.InterfaceConsts.Visible, 1);
            values.Put(CalendarContract.Calendars.InterfaceConsts.SyncEvents, 1);
            return values;
        }

        // get id for calendars with prefix
        private static List<string> GetCalendarIds(Context ctx, string prefix)
        {
            // Returns null for a blank prefix, a null or empty cursor, or any exception. Otherwise
            // it returns a list that may be empty. Callers treat null and empty alike.
            try
            {
                if (string.IsNullOrWhiteSpace(prefix))
                {
                    return null;
                }

                // get calendars with prefix FENDENIA
                string[] projection = new string[] { CalendarContract.Calendars.InterfaceConsts.Id, CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName };
                // All calendars on the device are queried, and the prefix filter is applied below
                // on the display name column.
                ICursor cursor = ctx.ContentResolver.Query(CALENDAR_URI, projection, null, null, null);

                if (cursor == null || cursor.Count <= 0)
                {
                    return null;
                }

                List<string> result = null;
                if (cursor.MoveToFirst())
                {
                    result = new List<string>();
                    do
                    {
                        // Column indexes follow the projection: 0 is the id and 1 is the display
                        // name.
                        int calendarId = cursor.GetInt(0);
                        string calendarName = cursor.GetString(1);
                        if (!string.IsNullOrWhiteSpace(calendarName) && calendarName.StartsWith(prefix))
                        {
                            result.Add(calendarId.ToString());
                        }
                    } while (cursor.MoveToNext());
                }
                cursor.Close();

                return result;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, TAG, "GetCalendarIds", ex.ToString());
                return null;
            }
        }

        // get ids event for calendar id
        private static List<string> GetCalendarEventIds(Context ctx, string calendarId)
        {
            try
            {

                string[]  projection    = new string[] { CalendarContract.Events.InterfaceConsts.Id };
                string    selection     = "calendar_id = ? ";
                string[]  selectionArgs = new string[] { calendarId };

                // Only the _id column of events in the given calendar is read.
                ICursor cur = ctx.ContentResolver.Query(CalendarContract.Events.ContentUri, projection, selection, selectionArgs, null);
                if (cur == null)
                {
                    return null;
                }
                List<string> result = null;
                // When there are no rows, result stays null rather than becoming an empty list.
                if (cur.MoveToFirst())
                {
                    result = new List<string>();
                    do
                    {
                        string eventId = cur.GetString(0);
                        result.Add(eventId);
                    } while (cur.MoveToNext());
                }
                cur.Close();
                return result;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, TAG, "getCalendarEventIds", ex.ToString());
                return null;
            }
        }

        // get all event ids by bin id
        private static List<string> GetCalendarEventIdsBin(int binId)
        {
            // Ids come from Realm entries, not the provider: each entry ending now or later for
            // the bin contributes its stored sysCalEventId as it is.
            var realm = RlmDb.getInstance();
            try
            {
                var currentDate = DateTimeOffset.Now;
                var realmEvents = realm.All<RlmCalendarEntry>().Where(e => e.end >= currentDate && e.binId == binId).AsRealmCollection();
                List<string> eventIds = new List<string>();
                foreach (var realmEvent in realmEvents)
                {
                    var eventId = realmEvent.sysCalEventId;
                    eventIds.Add(eventId);
                }
                return eventIds;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, TAG, "GetCalendarEventIdsBin", ex.ToString());
                return null;
            }
        }

        // add calendar event
        private static void AddCalendarEntry(Context ctx, string calendarId, RlmCalendarEntry realmEvent, Boolean enableAlarms)
        {
            // Must run inside a Realm write transaction, because it assigns sysCalEventId on the
            // managed entry.
            try
            {
                if (realmEvent == null)
                {
                    return;
                }

                // check required values
                string summary      = "Fendenia: " + realmEvent.bin.desc;
                // The event timezone is the device's default zone id, and the provider expects a
                // timezone alongside DTSTART.
                string timeZone     = Java.Util.TimeZone.Default.ID;
                // Unix milliseconds do not depend on the offset, so ToLocalTime leaves these
                // values unchanged.
                long beginTimestamp = realmEvent.start.ToLocalTime().ToUnixTimeMilliseconds();
                long endTimestamp   = realmEvent.end.ToLocalTime().ToUnixTimeMilliseconds();

                // add event
                ContentValues values = new ContentValues();
                values.Put(CalendarContract.Events.InterfaceConsts.Dtstart, beginTimestamp);
                values.Put(CalendarContract.Events.InterfaceConsts.Dtend, endTimestamp);
                values.Put(CalendarContract.Events.InterfaceConsts.Title, summary);
                // The same text serves as both title and description.
                values.Put(CalendarContract.Events.InterfaceConsts.Description, summary);
                values.Put(CalendarContract.Events.InterfaceConsts.AccessLevel, (int)EventsAccess.Private);
                values.Put(CalendarContract.Events.InterfaceConsts.CalendarId, long.Parse(calendarId));
                values.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, timeZone);
                ContentResolver cr = ctx.ContentResolver;
                // The last path segment of the returned event URI is the new event's row id.
                // Storing it on the Realm entry lets the alarm methods find this event later.
                string eventId = cr.Insert(CalendarContract.Events.ContentUri, values).LastPathSegment;
                realmEvent.sysCalEventId = eventId;

                // add alarm to event if enabled
                if (enableAlarms && realmEvent.bin.notifEnabled)
                {
                    values = new ContentValues();
                    values.Put(CalendarContract.Reminders.InterfaceConsts.EventId, long.Parse(eventId));
                    // A value of 0 minutes makes the reminder fire at the event start.
                    values.Put(CalendarContract.Reminders.InterfaceConsts.Minutes, 0);
                    values.Put(CalendarContract.Reminders.InterfaceConsts.Method, (int)RemindersMethod.Alert);
                    cr.Insert(CalendarContract.Reminders.ContentUri, values);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged per entry, so the caller's loop continues, and the entry
                // keeps whatever id it had before.
                Logger.Log(Logger.LogSeverity.Error, TAG, "AddCalendarEntry", ex.ToString());
            }
        }

        // add alarm to event
        private static void AddCalendarEntryAlarm(Context ctx, RlmCalendarEntry realmEvent)
        {
            // Adds one start-time alert reminder to an entry already mirrored into the provider.
            // Nothing is written to Realm, so no transaction is needed.
            try
            {
                if (realmEvent == null)
                {
                    return;
                }

                // check required values
                string eventId = realmEvent.sysCalEventId;
                // Entries never inserted as provider events have no id and are skipped.
                if (string.IsNullOrWhiteSpace(eventId))
                {
                    return;
                }

                // add alarm to event
                if (realmEvent.bin.notifEnabled)
                {
                    // The bin's own notifEnabled flag still gates the reminder, in addition to the
                    // global check the callers make.
                    ContentResolver cr = ctx.ContentResolver;
                    ContentValues values = new ContentValues();
                    values.Put(CalendarContract.Reminders.InterfaceConsts.EventId, long.Parse(eventId));
                    values.Put(CalendarContract.Reminders.InterfaceConsts.Minutes, 0);
                    values.Put(CalendarContract.Reminders.InterfaceConsts.Method, (int)RemindersMethod.Alert);
                    cr.Insert(CalendarContract.Reminders.ContentUri, values);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, TAG, "AddCalendarEntry", ex.ToString());
            }
        }
        
    }
}
