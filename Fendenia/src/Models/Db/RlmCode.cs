/*
 * Keeps one barcode record in the Realm database. SaveCode forces the primary key to 1 and
 * upserts, so each save replaces the single stored row. GetCode reads that row back, DeleteCode
 * clears the table in one transaction, and LogCode prints the stored fields. Every method catches
 * its own exceptions and sends them to the local logger and Firebase, so callers see failure only
 * as null from GetCode or false from SaveCode.
 */
using System;
using System.Linq;

using Realms;

namespace Fendenia.Models.Db
{

    [Preserve(AllMembers = true)]
    public class RlmCode : RealmObject
    {
        private const string TAG = "RlmCode";

        [PrimaryKey]
        public int codeId { get; set; }

        public System.String desc { get; set; }

        public int type { get; set; }

        public System.String val { get; set; }

        /// <summary>
        /// The type property holds one of these constants, and 0 marks a format the app does not
        /// support.
        /// </summary>
        public const int CODE_TYPE_TYPE_UNSUPPORTED = 0;
        public const int CODE_TYPE_TYPE_EAN8 = 1;
        public const int CODE_TYPE_TYPE_EAN13 = 2;
        public const int CODE_TYPE_TYPE_UPCA = 3;
        public const int CODE_TYPE_TYPE_CODE39 = 4;
        public const int CODE_TYPE_TYPE_CODE128 = 5;
        public const int CODE_TYPE_TYPE_QR = 6;
        public const int CODE_TYPE_TYPE_PDF417 = 7;

        public static RlmCode GetCode()
        {
            // This stays null when the table is empty or the query throws, so callers must check
            // for null.
            RlmCode code = null;
            try
            {
                Realm rlm = RlmDb.getInstance();
                code = rlm.All<RlmCode>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "GetCode", ex.ToString());
                Utils.FirebaseExceptionLogger.LogException(ex);
            }
            return code;
        }

        public static bool SaveCode(RlmCode code)
        {
            try
            {
                // Because the key is fixed at 1 and Add is called with update set to true, an
                // existing row is overwritten instead of a second row being added.
                code.codeId = 1;
                Realm rlm = RlmDb.getInstance();
                var newCode = rlm.Write<RlmCode>(() =>
                {
                    return rlm.Add<RlmCode>(code, true);
                });
            }
            catch (Exception ex)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "SaveCode", ex.ToString());
                Utils.FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }

        public static void DeleteCode()
        {
            try
            {
                Realm rlm = RlmDb.getInstance();

                // If RemoveAll throws, the transaction is disposed without Commit and rolls back,
                // so the stored rows stay intact.
                using (var t = rlm.BeginWrite())
                {
                    rlm.RemoveAll<RlmCode>();
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "DeleteCode", ex.ToString());
                Utils.FirebaseExceptionLogger.LogException(ex);
            }
        }

        public static void LogCode()
        {
            // A null here means either that no row is stored or that the read failed and GetCode
            // has already logged the error.
            RlmCode code = GetCode();
            if (code == null)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.DEBUG, TAG, "LogMunicipality", "code is null");
                return;
            }
            Utils.Logger.Log(Utils.Logger.LogSeverity.DEBUG, TAG, "LogCode",
                                " code : " + Environment.NewLine +
                                " codeId = " + code.codeId + Environment.NewLine +
                                " desc   = " + code.desc + Environment.NewLine +
                                " type   = " + code.type + Environment.NewLine +
                                " val    = " + code.val + Environment.NewLine
                                );
        }

    }
}
