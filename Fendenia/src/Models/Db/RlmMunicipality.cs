/*
 * Keeps a single municipality record in a Realm database, stored under primary key 1 so that each
 * save made through this class's builders replaces the previous one. Data from an API model is
 * copied field by field, with coordinates narrowed to float and the parent-name, street and
 * household fields cleared. GetMunicipality and SaveSubAreaName read the first stored object, and
 * the latter renames it inside a write transaction. Read and write failures are logged and sent to
 * Firebase, so callers get null or false back instead of an exception.
 */
using Fendenia.Api.Output;
using Realms;
using System;
using System.Linq;
using Xamarin.Forms.GoogleMaps.Clustering;
using Fendenia.Utils;

namespace Fendenia.Models.Db
{
    public class RlmMunicipality : RealmObject
    {
        private const string TAG = "RlmMunicipality";

        /// <summary>
        /// Both builders in this class set this to 1, so an add with update replaces the stored row
        /// instead of creating a second one.
        /// </summary>
        [PrimaryKey]
        public int dummyId { get; set; }

        /// <summary>
        /// The id from the API, kept apart from the fixed primary key above.
        /// </summary>
        public int municipalityId { get; set; }

        public string name { get; set; }

        public string province { get; set; }

        /// <summary>
        /// Filled from the API model's connectorTemplateId.
        /// </summary>
        public int connectorId { get; set; }

        public int customerId { get; set; }

        /// <summary>
        /// Narrowed from the API value by a float cast, which keeps only about seven significant
        /// digits.
        /// </summary>
        public float centerLat { get; set; }

        public float centerLon { get; set; }

        /// <summary>
        /// Filled from the API model's environmentalRequestEnabled flag.
        /// </summary>
        public bool envReportsEnabled { get; set; }

        public int parentId { get; set; }

        /// <summary>
        /// Both builders here set this and the street and household fields to null.
        /// </summary>
        public string parentName { get; set; }

        public bool hasInfoPage { get; set; }

        public string streetName { get; set; }

        public string streetNumber { get; set; }

        public string householdId { get; set; }


        /// <summary>
        /// The values are pinned explicitly, with UNKNOWN as 0, the default of an int that was
        /// never set.
        /// </summary>
        public enum GeolocationType
        {
            UNKNOWN = 0,
            AREA = 1,
            STREET = 2,
            HOUSEHOLD = 3,
        }

        public static RlmMunicipality GetMunicipality()
        {
            RlmMunicipality municipality = null;
            try
            {
                // FirstOrDefault gives null when nothing has been saved yet, and callers must
                // handle that.
                municipality = RlmDb.getInstance().All<RlmMunicipality>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetMunicipality", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            return municipality;
        }

        /// <summary>
        /// Builds an object that is not yet managed by Realm and writes nothing; pass it to
        /// SaveMunicipality(RlmMunicipality) to persist it.
        /// </summary>
        public static RlmMunicipality CopyMunicipality(ApiMunicipality m)
        {
            return new RlmMunicipality
            {
                dummyId = 1,
                municipalityId = m.municipalityId,
                name = m.name,
                province = m.province,
                connectorId = m.connectorTemplateId,
                customerId = m.customerId,
                centerLat = (float)m.centerLat,
                centerLon = (float)m.centerLon,
                envReportsEnabled = m.environmentalRequestEnabled,
                parentId = m.parentId,
                parentName = null,
                hasInfoPage = m.hasInfoPage,
                streetName = null,
                streetNumber = null,
                householdId = null
            };
        }
        /// <summary>
        /// The field mapping mirrors CopyMunicipality, so a change to one that is not made to the
        /// other leaves the two save paths storing different data.
        /// </summary>
        public static bool SaveMunicipality(ApiMunicipality m)
        {
            try
            {
                RlmMunicipality municipality = new RlmMunicipality();
                municipality.dummyId = 1;
                municipality.municipalityId = m.municipalityId;
                municipality.name = m.name;
                municipality.province = m.province;
                municipality.connectorId = m.connectorTemplateId;
                municipality.customerId = m.customerId;
                municipality.centerLat = (float)m.centerLat;
                municipality.centerLon = (float)m.centerLon;
                municipality.envReportsEnabled = m.environmentalRequestEnabled;
                municipality.parentId = m.parentId;
                municipality.parentName = null;
                municipality.hasInfoPage = m.hasInfoPage;
                municipality.streetName = null;
                municipality.streetNumber = null;
                municipality.householdId = null;
                Realms.Realm realm = RlmDb.getInstance();

                realm.Write(() =>
                {
                    // The true argument updates an existing object with the same primary key
                    // instead of failing on a duplicate key.
                    realm.Add(municipality, true);
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveMunicipality", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a caller-built object as it is, including whatever dummyId it carries.
        /// </summary>
        public static bool SaveMunicipality(RlmMunicipality m)
        {
            Realm realm;
            try
            {
                realm = RlmDb.getInstance();

                realm.Write(() =>
                {
                    realm.Add(m, true);
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveMunicipality", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }
            return true;
        }

        public static void SaveSubAreaName(string subAreaName)
        {
            try
            {
                Realm realm = RlmDb.getInstance();
                // When no row exists this is null, so the assignment below throws inside the using
                // block, the exception is caught and logged, and nothing is written.
                RlmMunicipality municipality = realm.All<RlmMunicipality>().FirstOrDefault();

                // Properties of a managed Realm object can only be changed inside a write
                // transaction, and disposing it without Commit discards the change.
                using (var trans = realm.BeginWrite())
                {
                    municipality.name = subAreaName;
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveSubAreaName", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Writes every field at DEBUG level, one per line; null strings concatenate as empty text.
        /// </summary>
        public static void LogMunicipality()
        {
            RlmMunicipality m = GetMunicipality();
            if (m == null)
            {
                Logger.Log(Logger.LogSeverity.DEBUG, TAG, "LogMunicipality", "municipality is null");
                return;
            }
            Logger.Log(Logger.LogSeverity.DEBUG, TAG, "LogMunicipality",
                " municipality : " + Environment.NewLine +
                " dummyId           = " + m.dummyId.ToString() + Environment.NewLine +
                " municipalityId    = " + m.municipalityId.ToString() + Environment.NewLine +
                " name              = " + m.name + Environment.NewLine +
                " province          = " + m.province + Environment.NewLine +
                " connectorId       = " + m.connectorId.ToString() + Environment.NewLine +
                " customerId        = " + m.customerId.ToString() + Environment.NewLine +
                " centerLat         = " + m.centerLat.ToString() + Environment.NewLine +
                " centerLon         = " + m.centerLon.ToString() + Environment.NewLine +
                " envReportsEnabled = " + m.envReportsEnabled.ToString() + Environment.NewLine +
                " parentId          = " + m.parentId.ToString() + Environment.NewLine +
                " parentName        = " + m.parentName + Environment.NewLine +
                " hasInfoPage       = " + m.hasInfoPage.ToString() + Environment.NewLine +
                " streetName        = " + m.streetName + Environment.NewLine +
                " streetNumber      = " + m.streetNumber + Environment.NewLine +
                " householdId       = " + m.householdId + Environment.NewLine
                );
        }
    }
}
