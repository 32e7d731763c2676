/*
 * Keeps the app's bins in the local Realm database and syncs them from API data while keeping
 * per-bin user settings. SaveBins reads the stored flags first, then upserts top-level bins and
 * then child bins in two separate write transactions, so children can link to parents that are
 * already committed. EnbaleBinAlarms changes one bin's notification flag, and PrintBins dumps
 * every stored bin to the debug log. Each method catches its own exceptions and sends them to both
 * Logger and FirebaseExceptionLogger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Realms;

namespace Fendenia.Models.Db
{
    /// <summary>
    /// AllMembers keeps every member, so the linker doesn't strip properties that Realm only
    /// reaches by reflection.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class RlmBin : RealmObject
    {
        /// <summary>
        /// Tag passed to Logger by each method in this class.
        /// </summary>
        private const string TAG = "RlmBin";

        [PrimaryKey]
        [Realms.Preserve]
        public int binId { get; set; }

        [Realms.Preserve]
        public string desc { get; set; }

        [Realms.Preserve]
        public int color { get; set; }

        [Realms.Preserve]
        public byte[] icon { get; set; }

        [Realms.Preserve]
        public bool isDoor2Door { get; set; }

        [Realms.Preserve]
        public bool hasInfoPage { get; set; }

        /// <summary>
        /// Raw parent id from the API; it keeps its value even when the parent link below resolves
        /// to null.
        /// </summary>
        [Realms.Preserve]
        public int parentId { get; set; }

        [Realms.Preserve]
        public RlmBin parent { get; set; }


        [Realms.Preserve]
        public bool notifEnabled { get; set; }

        [Realms.Preserve]
        public bool inCalendar { get; set; }

        [Realms.Preserve]
        public bool isSpecial { get; set; }

        [Realms.Preserve]
        public bool sysNotifDisabled { get; set; }

        /// <summary>
        /// Backlink collections are filled by Realm from the named properties on the other models,
        /// so SaveBins never sets them.
        /// </summary>
        [Backlink(nameof(RlmCalendarEntry.bin))]
        [Realms.Preserve]
        public IQueryable<RlmCalendarEntry> calendarEntries { get; }

        [Backlink(nameof(RlmPoi.binMain))]
        [Realms.Preserve]
        public IQueryable<RlmPoi> poisMain { get; }

        [Backlink(nameof(RlmPoi.bins))]
        [Realms.Preserve]
        public IQueryable<RlmPoi> pois { get; }


        public static bool SaveBins(List<ApiVirtualBin> bins)
        {
            try
            {
                Realm realm = RlmDb.getInstance();

                // Flags are read before any write because upserting a new RlmBin overwrites every
                // property, which would otherwise reset user choices. Each query is turned into a
                // list before Select, so the projection runs in memory.
                List<int> notifsDisabledStoredIds = realm.All<RlmBin>().Where((b) => b.notifEnabled == false).ToList().Select((b) => b.binId).ToList();
                List<int> sysNotifsDisabledStoredIds = realm.All<RlmBin>().Where((b) => b.sysNotifDisabled == true).ToList().Select((b) => b.binId).ToList();
                List<int> inCalendarStoredIds = realm.All<RlmBin>().Where((b) => b.inCalendar == true).ToList().Select((b) => b.binId).ToList();
                List<int> specialsStoredIds = realm.All<RlmBin>().Where((b) => b.isSpecial == true).ToList().Select((b) => b.binId).ToList();

                // Any parentId of zero or below counts as top-level.
                List<ApiVirtualBin> firstLine = bins.Where((b) => b.parentId <= 0).ToList();

                using (var trans = realm.BeginWrite())
                {
                    foreach (ApiVirtualBin b in firstLine)
                    {
                        RlmBin rb = new RlmBin();
                        rb.binId = b.id;
                        rb.desc = b.desc;
                        rb.color = b.color;
                        rb.icon = b.icon;
                        rb.isDoor2Door = b.isDoorToDoor;
                        rb.hasInfoPage = b.hasInfoPage;
                        rb.parentId = b.parentId;
                        rb.parent = null;
                        // Notifications stay on for new ids and turn off only for ids stored as
                        // disabled.
                        rb.notifEnabled = notifsDisabledStoredIds.Contains(rb.binId) ? false : true;
                        rb.inCalendar = inCalendarStoredIds.Contains(rb.binId) ? true : false;
                        rb.isSpecial = specialsStoredIds.Contains(rb.binId) ? true : false;
                        rb.sysNotifDisabled = sysNotifsDisabledStoredIds.Contains(rb.binId) ? true : false;
                        // A system-level disable wins: an id stored with sysNotifDisabled true and
                        // notifEnabled true is saved with notifEnabled false.
                        if (rb.sysNotifDisabled) rb.notifEnabled = false;
                        // update: true upserts by the binId primary key and replaces the stored
                        // object's fields. Stored bins missing from the API list are left in
                        // place.
                        realm.Add(rb, update: true);
                    }
                    // Committed separately, so the second pass can find these bins as parents.
                    trans.Commit();
                };

                List<ApiVirtualBin> secondLine = bins.Where((b) => b.parentId > 0).ToList();

                // If an exception occurs here, the uncommitted transaction is rolled back on
                // dispose, but the top-level commit above remains.
                using (var trans = realm.BeginWrite())
                {
                    foreach (ApiVirtualBin b in secondLine)
                    {
                        RlmBin rb = new RlmBin();
                        rb.binId = b.id;
                        rb.desc = b.desc;
                        rb.color = b.color;
                        rb.icon = b.icon;
                        rb.isDoor2Door = b.isDoorToDoor;
                        rb.hasInfoPage = b.hasInfoPage;
                        rb.parentId = b.parentId;
                        // Find returns null when no stored bin has that id, which leaves parent
                        // null. For example, a child with parentId 5 links to bin 5 only if bin 5
                        // was stored earlier or was in the first pass.
                        rb.parent = realm.Find<RlmBin>(b.parentId);
                        rb.notifEnabled = notifsDisabledStoredIds.Contains(rb.binId) ? false : true;
                        rb.inCalendar = inCalendarStoredIds.Contains(rb.binId) ? true : false;
                        rb.isSpecial = specialsStoredIds.Contains(rb.binId) ? true : false;
                        rb.sysNotifDisabled = sysNotifsDisabledStoredIds.Contains(rb.binId) ? true : false;
                        if (rb.sysNotifDisabled) rb.notifEnabled = false;
                        realm.Add(rb, update: true);
                    }
                    trans.Commit();
                };
            }
            catch (Exception ex)
            {
                // Any failure returns false to the caller, even when the first transaction already
                // committed.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(SaveBins), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sets only notifEnabled. A bin with sysNotifDisabled can be enabled here, but the next
        /// SaveBins forces it back to false.
        /// </summary>
        public static void EnbaleBinAlarms(int binId, bool enable)
        {
            try
            {
                Realm realm = RlmDb.getInstance();

                using (var trans = realm.BeginWrite())
                {
                    // For an unknown id Find yields null, so the assignment throws. The catch
                    // below logs it and nothing is committed.
                    RlmBin binToUpdate = realm.Find<RlmBin>(binId);
                    binToUpdate.notifEnabled = enable;
                    trans.Commit();
                };
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(SaveBins), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }


        public static void PrintBins()
        {
            // print bins
            try
            {
                // Sorted by description to make the log easier to scan. The method only reads and
                // writes nothing.
                var bins = RlmDb.getInstance().All<RlmBin>().OrderBy((b) => b.desc).AsRealmCollection();
                foreach (RlmBin b in bins)
                {
                    Logger.Log(Logger.LogSeverity.DEBUG, TAG, nameof(PrintBins), (Environment.NewLine +
                                                                                 "binId       : " + b.binId.ToString() + Environment.NewLine +
                                                                                 "desc        : " + b.desc + Environment.NewLine +
                                                                                 "color       : " + b.color.ToString() + Environment.NewLine +
                                                                                 "isDoor2Door : " + b.isDoor2Door.ToString() + Environment.NewLine +
                                                                                 "hasInfoPage : " + b.hasInfoPage.ToString() + Environment.NewLine +
                                                                                 "parentId    : " + b.parentId.ToString() + Environment.NewLine +
                                                                                 "notifs      : " + b.notifEnabled.ToString() + Environment.NewLine +
                                                                                 "inCal       : " + b.inCalendar.ToString() + Environment.NewLine +
                                                                                 "isSpecial   : " + b.isSpecial.ToString() + Environment.NewLine +
                                                                                 "sysNotifs   : " + b.sysNotifDisabled.ToString()));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(PrintBins), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }
    }
}
