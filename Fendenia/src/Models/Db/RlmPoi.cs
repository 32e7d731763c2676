/*
 * Replaces the locally stored points of interest with a list received from the API, inside one
 * Realm write transaction. SavePois removes every stored point, then builds one record per input
 * item. Each record is linked to RlmBin rows already in the database by id, and to the RlmPoiIcon
 * whose key matches, so bins and icons must be saved before points for those links to resolve. A
 * record's title comes from its linked bins or, failing that, from a resource string. Errors are
 * logged and reported; SavePois then returns false, while Clear only logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Resx;
using Fendenia.Utils;
using Realms;
using Xamarin.Forms;

namespace Fendenia.Models.Db {
    public class RlmPoi : RealmObject {
        private const string TAG = "RlmPoi";

        [PrimaryKey] [Preserve] public int poiId { get; set; }
        [Preserve] public string title { get; set; }
        [Preserve] public string desc { get; set; }
        [Preserve] public int areaId { get; set; }
        [Preserve] public float lat { get; set; }
        [Preserve] public float lon { get; set; }
        [Preserve] public float dist { get; set; }
        [Preserve] public int customerId { get; set; }
        [Preserve] public string customerDesc { get; set; }
        [Preserve] public int ownerId { get; set; }
        [Preserve] public string ownerDesc { get; set; }
        [Preserve] public string extendedInfo { get; set; }
        [Preserve] public bool hasInfoPage { get; set; }
        [Preserve] public bool isUserReported { get; set; }
        [Preserve] public bool isGreenEcoPoint { get; set; }
        [Preserve] public int binMainId { get; set; }
        /// <summary>
        /// Null when binMainId is 0 or no stored bin has that id, while binMainId still keeps the
        /// raw value.
        /// </summary>
        [Preserve] public RlmBin binMain { get; set; }
        /// <summary>
        /// Filled only in step with bins, so binIds[i] is the id of bins[i]; ids whose bin is not
        /// stored are left out of both lists.
        /// </summary>
        [Preserve] public IList<int> binIds { get; }
        [Preserve] public IList<RlmBin> bins { get; }
        [Preserve] public RlmPoiIcon icon { get; set; }
        [Preserve] public string iconKey { get; set; }

        [Preserve]
        public RlmPoi() {
        }

        /// <summary>
        /// Deletes every stored point; a failure is logged and reported but not passed to the
        /// caller.
        /// </summary>
        public static void Clear() {
            try {
                var realm = RlmDb.getInstance();

                using(var transaction = realm.BeginWrite()) {
                    realm.RemoveAll<RlmPoi>();
                    transaction.Commit();
                }
            } catch(Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Clear", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
        }

        public static bool SavePois(List<ApiPoi> pois) {
            try {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var realm = RlmDb.getInstance();

                // Removal and insertion share one transaction: if any step throws, the transaction
                // is disposed without Commit and the previous contents remain.
                using(var transaction = realm.BeginWrite()) {
                    realm.RemoveAll<RlmPoi>();

                    foreach(var poi in pois) {
                        var o = new RlmPoi();
                        o.poiId = poi.id;
                        o.desc = poi.desc;
                        o.areaId = poi.areaId;
                        o.lat = (float)poi.lat;
                        o.lon = (float)poi.lon;
                        o.dist = poi.dist;
                        o.customerId = poi.customerId;
                        o.customerDesc = poi.customerDesc;
                        o.ownerId = poi.ownerId;
                        o.ownerDesc = poi.ownerDesc;
                        o.extendedInfo = poi.extendedInfo;
                        o.hasInfoPage = poi.hasInfoPage;
                        o.isUserReported = poi.isUserReported;
                        o.isGreenEcoPoint = poi.isGreenEcoPoint;
                        o.binMainId = poi.vBinIdMain;

                        // main
                        if(o.binMainId > 0) {
                            // The main bin is added first, so when it is found it is bins[0].
                            var bin = realm.Find<RlmBin>(poi.vBinIdMain);
                            if(bin != null) {
                                o.binMain = bin;
                                o.bins.Add(bin);
                                o.binIds.Add(poi.vBinIdMain);
                            }
                        }

                        // The single vBinId is used only when no id list is sent; a list with
                        // entries takes precedence over it.
                        if(poi.vBinIds == null || poi.vBinIds.Count() == 0) {
                            if(poi.vBinId > 0) {
                                var bin = realm.Find<RlmBin>(poi.vBinId);
                                if(bin != null) {
                                    o.bins.Add(bin);
                                    o.binIds.Add(poi.vBinId);
                                }
                            }
                        } else {
                            foreach(var binId in poi.vBinIds) {
                                // The main id is skipped because it was already added above, and
                                // ids of zero or below mean no bin.
                                if(binId > 0 && binId != poi.vBinIdMain) {
                                    var rlmBin = realm.Find<RlmBin>(binId);
                                    if(rlmBin != null) {
                                        o.bins.Add(rlmBin);
                                        o.binIds.Add(binId);
                                    }
                                }
                            }
                        }

                        // icon is null when no stored icon has this key, yet iconKey still keeps
                        // the key; if several icons match, the first is taken.
                        var rlmIcon = realm.All<RlmPoiIcon>().Where(i => i.key == poi.markerIconKey).FirstOrDefault();
                        o.icon = rlmIcon;
                        o.iconKey = poi.markerIconKey;

                        // Example: with no main bin and vBinIds resolving to two stored bins, bins
                        // has two entries and the title falls to a multi-bin resource; with
                        // exactly one resolved bin, its desc is used.
                        if(o.binMain != null) {
                            o.title = o.binMain.desc;
                        } else if(o.bins != null && o.bins.Count == 1) {
                            o.title = o.bins[0].desc;
                        } else {
                            if(o.isUserReported) {
                                o.title = AppResources.PoiMultiBinUser;
                            } else {
                                o.title = AppResources.PoiMultiBin;
                            }
                        }

                        // Adding a second point with an existing poiId throws, which aborts the
                        // whole save and returns false.
                        realm.Add(o);
                    }

                    transaction.Commit();
                }

                sw.Stop();
            } catch(Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SavePois", e.ToString());
                FirebaseExceptionLogger.LogException(e);
                return false;
            }

            return true;
        }
    }
}
