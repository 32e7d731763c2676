/*
 * Stores notices and news in the Realm database, keyed by the server's communication id. Static
 * helpers count rows by type, set the local read flag, wipe all rows, and upsert a downloaded
 * batch in one write transaction. The server never sends the read flag, so SaveCommunications
 * copies it from the stored row before replacing that row. Database errors are logged and reported
 * instead of thrown, and the save returns false so callers can keep the old row version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Models.Pref;
using Fendenia.Utils;
using Realms;

namespace Fendenia.Models.Db
{
    /// <summary>
    /// A notice or a news item of the municipality; the read flag is local and survives syncs.
    /// </summary>
    public class RlmCommunication : RealmObject
    {
        private const string TAG = "RlmCommunication";

        /// <summary>
        /// Values of type as sent by the server; news is 1.
        /// </summary>
        public enum COMM_TYPE
        {
            /// <summary>
            /// Notices have two codes, with and without a photo, and NumAvvisi counts both of them.
            /// A type outside these three codes is counted by neither helper.
            /// </summary>
            AVVISO = 0,
            NOTIZIA = 1,
            AVVISO_CON_FOTO = 2,
        }

        /// <summary>
        /// The server id is the primary key, so Find can look a row up by it and Add with update
        /// true replaces the row that has the same id.
        /// </summary>
        [PrimaryKey]
        public int commId { get; set; }

        /// <summary>
        /// Set only on the device by SetCommReadState. SaveCommunications carries it over from the
        /// stored row.
        /// </summary>
        public bool read { get; set; }

        public string source { get; set; }

        /// <summary>
        /// Parsed from the server string. It is default(DateTimeOffset) when the string cannot be
        /// parsed.
        /// </summary>
        public DateTimeOffset date { get; set; }

        public string title { get; set; }

        public string htmlText { get; set; }

        public string plainText { get; set; }

        public string photoUrl { get; set; }

        public string thumbnailUrl { get; set; }

        /// <summary>
        /// The raw server code, compared with the COMM_TYPE values by the counting helpers.
        /// </summary>
        public int type { get; set; }

        public static int NumAvvisi()
        {
            // Unlike the other helpers this has no try/catch, so a database error reaches the
            // caller.
            return RlmDb.getInstance().All<RlmCommunication>()
                .Where(c => c.type == (int)COMM_TYPE.AVVISO || c.type == (int)COMM_TYPE.AVVISO_CON_FOTO).Count();
        }

        public static int NumNotizie()
        {
            return RlmDb.getInstance().All<RlmCommunication>().Where(c => c.type == (int)COMM_TYPE.NOTIZIA).Count();
        }

        public static void SetCommReadState(int commId, bool read)
        {
            try
            {
                Realm realm = RlmDb.getInstance();
                RlmCommunication comm = realm.Find<RlmCommunication>(commId);
                // An unknown id is ignored and nothing is written.
                if (comm == null)
                    return;
                using (var trans = realm.BeginWrite())
                {
                    comm.read = read;
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SetCommReadState", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes the stored communications and their row version, so the next sync downloads
        /// those of the current area.
        /// </summary>
        public static void DeleteCommunications()
        {
            try
            {
                Realm realm = RlmDb.getInstance();
                // Rows are removed before the row version is reset to 0. If the removal throws,
                // the version is left unchanged.
                realm.Write(() => realm.RemoveAll<RlmCommunication>());
                PrefsHelper.SetCommunicationsRowversion(0);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "DeleteCommunications", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Upserts the received communications, keeping the read flag of the stored ones.
        /// </summary>
        public static bool SaveCommunications(List<ApiCommunication> communications)
        {
            // A null list counts as success with nothing written, and callers use true as
            // permission to advance the row version.
            if (communications == null)
                return true;
            try
            {
                Realm realm = RlmDb.getInstance();
                realm.Write(() =>
                {
                    foreach (ApiCommunication c in communications)
                    {
                        // The stored row is read before Add replaces it, because the new object
                        // would otherwise lose the read flag.
                        RlmCommunication stored = realm.Find<RlmCommunication>(c.id);
                        // A string with no offset is taken as device local time. A string that
                        // cannot be parsed gives default(DateTimeOffset), and the item is still
                        // saved.
                        DateTimeOffset.TryParse(c.date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTimeOffset date);
                        // With update true, a row with the same commId is overwritten instead of
                        // raising a duplicate key error. If one id appears twice in the batch, the
                        // later copy wins and keeps the read flag.
                        realm.Add(new RlmCommunication
                        {
                            commId = c.id,
                            read = stored != null && stored.read,
                            source = c.source,
                            date = date,
                            title = c.title,
                            htmlText = c.htmlText,
                            plainText = c.plainText,
                            photoUrl = c.photoUrl,
                            thumbnailUrl = c.thumbnailUrl,
                            type = c.type
                        }, true);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveCommunications", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                // An exception inside Write leaves the transaction uncommitted, so none of the
                // batch is stored and the caller keeps the old row version.
                return false;
            }
            return true;
        }
    }
}
