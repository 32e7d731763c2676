/*
 * Replaces the stored marker icons with those received from the API, inside one Realm write
 * transaction. GetScaleFactor reads the screen density on the main thread and waits for the
 * result. SavePoiIcons then resizes every icon by that factor before storing it. Errors are logged
 * and reported; SavePoiIcons then returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Realms;
using Xamarin.Forms;

namespace Fendenia.Models.Db {
    public class RlmPoiIcon : RealmObject {
        private const string TAG = "RlmPoiIcon";

        /// <summary>
        /// This is not a primary key, so duplicate keys can be stored; RlmPoi takes the first
        /// match.
        /// </summary>
        [Preserve] public string key { get; set; }
        [Preserve] public byte[] data { get; set; }

        [Preserve]
        public RlmPoiIcon() {
        }

        public static void Clear() {
            try {
                var realm = RlmDb.getInstance();

                using(var transaction = realm.BeginWrite()) {
                    realm.RemoveAll<RlmPoiIcon>();
                    transaction.Commit();
                }
            } catch(Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Clear", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
        }

        public static bool SavePoiIcons(List<ApiPoiIcon> icons) {
            try {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var realm = RlmDb.getInstance();

                using(var transaction = realm.BeginWrite()) {
                    realm.RemoveAll<RlmPoiIcon>();

                    double scaleFactor = GetScaleFactor();

                    foreach(var icon in icons) {
                        var o = new RlmPoiIcon();
                        o.key = icon.markerIconKey;
                        // A factor of 1 stores the bytes exactly as received and skips the call to
                        // ScaleImage.
                        if(scaleFactor == 1) {
                            o.data = icon.markerIcon;
                        } else {
                            o.data = BitmapUtils.ScaleImage(icon.markerIcon, scaleFactor);
                        }
                        realm.Add(o);
                    }

                    transaction.Commit();
                }

                sw.Stop();
            } catch(Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SavePoiIcons", e.ToString());
                FirebaseExceptionLogger.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps density bands to a factor. For example, density 2.5 falls in the band of 2 or more
        /// and gives 0.75, so icons are stored at three quarters of their size; a density of 4 or
        /// more enlarges them by half.
        /// </summary>
        private static double GetScaleFactor() {
            double density = 0;
            ManualResetEventSlim mre = new ManualResetEventSlim(false);
            Device.BeginInvokeOnMainThread(() => {
                density = ScreenUtils.DeviceDensity;
                mre.Set();
            });
            // Wait gives up after 1000 ms; if the main-thread read has not run by then, density
            // stays 0 and the lowest factor, 0.375, is used.
            mre.Wait(1000);

            double currentScale = 1;

            if(density >= 4) {
                currentScale = 1.5;
            } else if(density >= 3) {
                currentScale = 1;
            } else if(density >= 2) {
                currentScale = 0.75;
            } else if(density >= 1.5) {
                currentScale = 0.5;
            } else if(density >= 1) {
                currentScale = 0.375;
            } else {
                currentScale = 0.375;
            }

            return currentScale;
        }
    }
}
