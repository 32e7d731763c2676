/*
 * Stores calendar entries that tie a bin to a day with start, end and alarm times in Realm, and
 * offers static methods to replace, clear and query them. SaveCalendar first clears every bin's
 * inCalendar flag through ResetCalendarBins. It then rebuilds all entries from the API list in one
 * write transaction, flagging the bins of the entries it keeps. HasCalendar and NextCalendarEntry
 * read only entries whose start is now or later. Each method gets the Realm from RlmDb.getInstance
 * and logs exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Realms;

using Fendenia.Api.Output;

using Fendenia.Utils;

namespace Fendenia.Models.Db
{
    [Preserve(AllMembers = true)]
    public class RlmCalendarEntry : RealmObject
    {
        private const string TAG = "RlmCalendarEntry";

        /// <summary>
        /// SaveCalendar builds this key from the start timestamp with its low byte replaced by the
        /// bin id, then moves it upward past keys already in use.
        /// </summary>
        [PrimaryKey]
        public int calendarEntryId { get; set; }

        public int binId { get; set; }

        public RlmBin bin { get; set; }

        /// <summary>
        /// Each Str field keeps the raw API string next to its parsed DateTimeOffset.
        /// </summary>
        public System.String dayStr { get; set; }
        
        public System.DateTimeOffset day { get; set; }

        public System.String startStr { get; set; }

        public System.DateTimeOffset start { get; set; }

        public System.String endStr { get; set; }

        public System.DateTimeOffset end { get; set; }

        public string alarmStr { get; set; }

        /// <summary>
        /// Equals start when the API sends a blank alarm.
        /// </summary>
        public System.DateTimeOffset alarm { get; set; }

        public bool alarmTriggered { get; set; }

        public System.String sysCalEventId { get; set; }

        /// <summary>
        /// Fallbacks handed to CalendarDateUtils.ParseTime: the start one for start and alarm, the
        /// end one for end.
        /// </summary>
        public const string CALENDAR_ENTRY_START_HH_MM_DEF = "08:00";
        public const string CALENDAR_ENTRY_END_HH_MM_DEF = "22:00";

        /// <summary>
        /// Removes entries only; the bins' inCalendar flags keep their values.
        /// </summary>
        public static void DeleteCalendar()
        {
            try
            {
                Realm rlm = RlmDb.getInstance();
                using (var t = rlm.BeginWrite())
                {
                    rlm.RemoveAll<RlmCalendarEntry>();
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "DeleteCalendar", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        public static bool SaveCalendar(List<ApiCalendarEntry> calendar)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // This runs and commits in its own transaction before the rebuild below, so the
                // bins are already unflagged if the rebuild throws.
                ResetCalendarBins();

                // Entries whose day falls before the first day of the current week are dropped.
                var earliest = CalendarDateUtils.GetFirstDayOfWeek(DateTimeOffset.Now);

                Realm rlm = RlmDb.getInstance();

                using (var t = rlm.BeginWrite())
                {
                    // The stored calendar is fully replaced, so a null or empty list leaves no
                    // entries at all.
                    rlm.RemoveAll<RlmCalendarEntry>();
                    if ((calendar != null) && (calendar.Count > 0))
                    {
                        foreach (ApiCalendarEntry apiCalendarEntry in calendar)
                        {
                            // Entries with a bin id of zero or less, or whose bin is not stored,
                            // are skipped.
                            if (apiCalendarEntry.vBinId > 0)
                            {
                                // Supposedly, realm does cache/proxy bins
                                RlmBin bin = rlm.Find<RlmBin>(apiCalendarEntry.vBinId);
                                if (bin != null)
                                {
                                    var rlmCalendarEntry = new RlmCalendarEntry();
                                    rlmCalendarEntry.binId = apiCalendarEntry.vBinId;
                                    rlmCalendarEntry.bin = bin;
                                    // A FormatException from any parse logs the error and skips
                                    // only this entry; the rest of the list is still saved.
                                    try
                                    {
                                        rlmCalendarEntry.dayStr = apiCalendarEntry.day;
                                        rlmCalendarEntry.day = CalendarDateUtils.ParseDay(apiCalendarEntry.day);

                                        rlmCalendarEntry.startStr = apiCalendarEntry.start;
                                        rlmCalendarEntry.start = CalendarDateUtils.ParseTime(rlmCalendarEntry.day, apiCalendarEntry.start, CALENDAR_ENTRY_START_HH_MM_DEF);

                                        rlmCalendarEntry.endStr = apiCalendarEntry.end;
                                        rlmCalendarEntry.end = CalendarDateUtils.ParseTime(rlmCalendarEntry.day, apiCalendarEntry.end, CALENDAR_ENTRY_END_HH_MM_DEF);

                                        rlmCalendarEntry.alarmStr = apiCalendarEntry.alarm;
                                        if (string.IsNullOrWhiteSpace(apiCalendarEntry.alarm))
                                        {
                                            rlmCalendarEntry.alarm = rlmCalendarEntry.start;
                                        }
                                        else
                                        {
                                            rlmCalendarEntry.alarm = CalendarDateUtils.ParseTime(rlmCalendarEntry.day, apiCalendarEntry.alarm, CALENDAR_ENTRY_START_HH_MM_DEF);
                                        }

                                        // These continues run before the bin flags below are set,
                                        // so a bin whose entries are all dropped stays out of the
                                        // calendar.
                                        if (rlmCalendarEntry.day < earliest)
                                        {
                                            continue;
                                        }
                                        // End must be strictly later than both start and alarm;
                                        // equal times drop the entry.
                                        if ((rlmCalendarEntry.end <= rlmCalendarEntry.start) || (rlmCalendarEntry.end <= rlmCalendarEntry.alarm))
                                        {
                                            continue;
                                        }

                                    }
                                    catch (FormatException ex)
                                    {
                                        Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveCalendar", ex.ToString());
                                        continue;
                                    }

                                    // Bin changes are part of the same transaction as the entries.
                                    // A disabled notification also turns notifEnabled off, but
                                    // nothing here turns it back on.
                                    bin.inCalendar = true;
                                    bin.isSpecial = apiCalendarEntry.isSpecial;
                                    bin.sysNotifDisabled = apiCalendarEntry.isNotifDisabled;
                                    if (bin.sysNotifDisabled)
                                    {
                                        bin.notifEnabled = false;
                                    }

                                    // Converting DateTimeOffset to unix timestamp, we get it with second precision, 
                                    // so the low 8 bits can hold the bin id within Int31 (0x7FFFFFFF)
                                    // this allows us to have two types of keys without using the expensive concatenation of bin.binId + this.start
                                    // that will not work because realm dotnet does not index concatenated keys 
                                    UInt32 binIdMask = (UInt32)rlmCalendarEntry.binId;
                                    // Example: a start of 0x6553F1A5 seconds becomes 0x6553F100
                                    // after the shifts, and with bin id 7 it becomes 0x6553F107.
                                    // Bin ids above 255 are ORed into the timestamp bits.
                                    UInt32 start32 = ((((UInt32)rlmCalendarEntry.start.ToUnixTimeSeconds()) >> 8) << 8) | binIdMask;
                                    int calendarEntryId = (int)start32;
                                    // Two entries with the same bin in the same 256-second window
                                    // get the same base key, so the key is raised by one until it
                                    // is unused.
                                    while (rlm.Find<RlmCalendarEntry>(calendarEntryId) != null)
                                    {
                                        calendarEntryId++;
                                    }
                                    rlmCalendarEntry.calendarEntryId = calendarEntryId;

                                    rlm.Add(rlmCalendarEntry);
                                }
                            }
                        }
                    }
                    // Any exception other than FormatException leaves this block without Commit,
                    // and disposing the transaction discards every change made in it.
                    t.Commit();
                }
                stopwatch.Stop();
            }
            catch (Exception ex)
            {
                // The caller only gets false; unlike the other handlers, this one does not report
                // to FirebaseExceptionLogger.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveCalendar", ex.ToString());
                return false;
            }
            return true;
        }

        public static void ResetCalendarBins()
        {
            try
            {
                Realm rlm = RlmDb.getInstance();

                // The collection is read outside the transaction, and the loop inside it changes
                // each bin.
                IRealmCollection<RlmBin> bins = rlm.All<RlmBin>().AsRealmCollection();
                using (var t = rlm.BeginWrite())
                {
                    foreach (RlmBin bin in bins)
                    {
                        bin.inCalendar = false;
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "ResetCalendarBins", ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only if some entry starts now or later; any error also gives false.
        /// </summary>
        public static bool HasCalendar()
        {
            bool hasCalendar = false;
            try
            {
                hasCalendar = RlmDb.getInstance().All<RlmCalendarEntry>().Where(c => c.start >= DateTimeOffset.Now).Any();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "HasCalendar", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            return hasCalendar;
        }

        /**
         * Returns the next scheduled RlmCalendarEntry for a given bin
         * otherwise returns null
         */
        public static RlmCalendarEntry NextCalendarEntry(int binId)
        {
            RlmCalendarEntry calendarEntry = null;
            try
            {
                var rlm = RlmDb.getInstance();
                var bin = rlm.Find<RlmBin>(binId);
                if (bin == null) return null;
                // Takes the first future entry in the collection's own order; no sorting by start
                // is applied here.
                calendarEntry = bin.calendarEntries.Where(c => c.start >= DateTimeOffset.Now).FirstOrDefault();
                return calendarEntry;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NextCalendarEntry", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            return calendarEntry;
        }

    }
}
