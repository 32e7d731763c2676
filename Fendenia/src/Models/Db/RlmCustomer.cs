/*
 * Keeps the customer of the chosen municipality as a single Realm row. SaveCustomer always writes
 * dummyId 1 with update enabled, so each save overwrites that one row instead of adding another.
 * GetCustomer reads the first row back. Both methods catch and log database errors: GetCustomer
 * then returns null and SaveCustomer returns false.
 */
using System;
using System.Linq;
using Fendenia.Utils;
using Realms;

namespace Fendenia.Models.Db
{
    /// <summary>
    /// The customer of the chosen municipality (single row, dummyId 1). customerId 0 means the
    /// municipality is not registered.
    /// </summary>
    public class RlmCustomer : RealmObject
    {
        private const string TAG = "RlmCustomer";

        /// <summary>
        /// A constant key, always 1, which keeps the table to a single row.
        /// </summary>
        [PrimaryKey]
        public int dummyId { get; set; }

        public int customerId { get; set; }

        public string name { get; set; }

        public string logo_url { get; set; }

        public static RlmCustomer GetCustomer()
        {
            RlmCustomer customer = null;
            try
            {
                // Null when nothing has been saved yet, which is the same result as a failed read.
                customer = RlmDb.getInstance().All<RlmCustomer>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetCustomer", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            return customer;
        }

        public static bool SaveCustomer(int customerId, string name, string logoUrl)
        {
            try
            {
                RlmCustomer customer = new RlmCustomer
                {
                    dummyId = 1,
                    customerId = customerId,
                    name = name,
                    logo_url = logoUrl
                };
                Realm realm = RlmDb.getInstance();
                realm.Write(() =>
                {
                    // With update true, the row with key 1 is replaced in full, so a null name or
                    // logoUrl clears the stored value.
                    realm.Add(customer, true);
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveCustomer", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }
    }
}
