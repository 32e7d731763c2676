/*
 * Keeps the stored web-view services in step with a service list from the API, inside one Realm
 * write transaction. SaveWebviewServices first disables every stored row. It then passes each API
 * service and each of its child services to UpdateDbServiceFromApi, which updates the matching row
 * or adds a new one, enabling it either way. Rows absent from the response stay stored but
 * disabled, and children point to their top-level row through parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fendenia.Api.Output;

using Realms;

using Fendenia.Utils;

namespace Fendenia.Models.Db
{
    public class RlmWebviewService : RealmObject
    {
        private const string TAG = "RlmWebviewService";

        [PrimaryKey]
        public string uniqueKey { get; set; } //Sting name used as key in Realm db table. PRIMARY KEY
        public string name { get; set; }
        public string logoUrl { get; set; }
        public string startUrl { get; set; }
        public string tokenCookieName { get; set; }
        public string activationCode { get; set; }
        public bool nativeNavigation { get; set; }
        public bool activated { get; set; }
        public bool enabled { get; set; }
        /// <summary>
        /// Cleared whenever tokenCookieName changes, so a stored value is never kept under a
        /// different cookie name.
        /// </summary>
        public string tokenCookieValue { get; set; }
        public int sortOrder { get; set; }
        public RlmWebviewService parent { get; set; }
        /// <summary>
        /// Filled by Realm from every row whose parent is this one; it is read-only.
        /// </summary>
        [Backlink(nameof(parent))]
        public IQueryable<RlmWebviewService> children { get; }


        public static bool SaveWebviewServices(List<ApiWebviewService> new_services)
        {
            try
            {
                var rlm = RlmDb.getInstance();
                using (var tr = rlm.BeginWrite())
                {
                    // set all services as remotely disabled
                    List<RlmWebviewService> services = rlm.All<RlmWebviewService>().ToList();
                    foreach (var svc in services)
                    {
                        svc.enabled = false;
                    }

                    // for each public service in the api response, update them in our db
                    if (new_services != null)
                    {
                        foreach (var api_svc in new_services)
                        {
                            var top_level_svc = UpdateDbServiceFromApi(rlm, services, api_svc, null);

                            // parse/save child services (waste transfer list)
                            if (api_svc.childServices != null && api_svc.childServices.Length > 0)
                            {
                                foreach (var api_child_svc in api_svc.childServices)
                                {
                                    UpdateDbServiceFromApi(rlm, services, api_child_svc, top_level_svc);
                                }
                            }
                        }
                    }

                    // If an exception skips this commit, disposing the transaction discards the
                    // disabling and every update above, and the method returns false.
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(SaveWebviewServices), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return false;
            }

            return true;
        }

        private static RlmWebviewService UpdateDbServiceFromApi(Realm rlm, List<RlmWebviewService> db_services, ApiWebviewService new_svc, RlmWebviewService parent)
        {
            // Matching is by uniqueKey only, so one row can move between top level and child,
            // because parent is overwritten below and is null for top-level services.
            var db_svc = db_services.FirstOrDefault(s => s.uniqueKey == new_svc.uniqueKey);
            if (db_svc != null)
            {
                // A changed activation code drops earlier activation. Even a change to an empty
                // code sets activated to false, unlike the automatic activation of new rows.
                if (StringAreDifferent_Safe(db_svc.activationCode, new_svc.activationCode))
                {
                    db_svc.activated = false;
                }

                if (StringAreDifferent_Safe(db_svc.tokenCookieName, new_svc.tokenCookieName))
                {
                    db_svc.tokenCookieValue = null;
                }

                //update db service
                db_svc.activationCode = new_svc.activationCode;
                db_svc.enabled = true;
                db_svc.logoUrl = new_svc.logoUrl;
                db_svc.name = new_svc.name;
                db_svc.startUrl = new_svc.startUrl;
                db_svc.tokenCookieName = new_svc.tokenCookieName;
                db_svc.nativeNavigation = new_svc.nativeNavigation;
                db_svc.sortOrder = new_svc.sortOrder;
                db_svc.parent = parent;
            }
            else
            {
                //add service to db
                db_svc = new RlmWebviewService
                {
                    activated = string.IsNullOrWhiteSpace(new_svc.activationCode), //activate automatically, if not requires activation
                    activationCode = new_svc.activationCode,
                    enabled = true,
                    logoUrl = new_svc.logoUrl,
                    name = new_svc.name,
                    startUrl = new_svc.startUrl,
                    tokenCookieName = new_svc.tokenCookieName,
                    tokenCookieValue = null,
                    uniqueKey = new_svc.uniqueKey,
                    nativeNavigation = new_svc.nativeNavigation,
                    sortOrder = new_svc.sortOrder,
                    parent = parent,
                };

                // With update set to false, Add throws instead of overwriting when the primary key
                // already exists.
                rlm.Add(db_svc, update: false);
            }

            // Returned so the caller can pass a top-level row as the parent of its children.
            return db_svc;
        }

        /// <summary>
        /// Null-aware equality test: (null, null) gives false, (null, "") gives true and ("a", "a")
        /// gives false.
        /// </summary>
        private static bool StringAreDifferent_Safe(string s1, string s2)
        {
            if (s1 == null && s2 == null)
            {
                return false;
            }

            if (s1 == null && s2 != null || s2 == null && s1 != null)
            {
                return true;
            }

            return s1 != s2;
        }
    }
}
