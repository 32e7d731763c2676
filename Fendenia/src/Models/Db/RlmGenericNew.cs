using System;
using System.Collections.Generic;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Realms;

namespace Fendenia.Models.Db
{
    /// <summary>
    /// A generic item of the text search, synced incrementally by row version.
    /// </summary>
    public class RlmGenericNew : RealmObject
    {
        private const string TAG = "RlmGenericNew";

        [PrimaryKey]
        public int genericId { get; set; }

        public string desc { get; set; }

        /// <summary>
        /// Upserts the received generics; items not received are kept.
        /// </summary>
        public static bool SaveGenerics(List<ApiGenericNew> generics)
        {
            if (generics == null)
                return true;
            try
            {
                Realm realm = RlmDb.getInstance();
                realm.Write(() =>
                {
                    foreach (ApiGenericNew g in generics)
                    {
                        realm.Add(new RlmGenericNew { genericId = g.ID, desc = g.description }, true);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveGenerics", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }
    }
}
