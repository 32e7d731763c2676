using Fendenia.Utils;
using Realms;
using Xamarin.Essentials;

namespace Fendenia.DB
{
    /// <summary>
    /// Class that describes the visibility of menu. If a field is "true" the record must be shown otherwise not.
    /// </summary>
    public class AntiduressRealm : RealmObject
    {
        [PrimaryKey]
        public string Id { get; set; }
        public bool NormalAntiduress { get; set; }
        public bool DynamicAntiduress { get; set; }
        public bool TuristicAntiduress { get; set; }

        public AntiduressRealm()
        {
        }

        /// <summary>
        /// Copies the first stored record; the collection must hold at least one entry or indexing
        /// fails. The copy is detached, so it can be edited and written back without an open write
        /// transaction.
        /// </summary>
        public AntiduressRealm(Realm realm)
        {
            var items = realm.All<AntiduressRealm>();
                var antiduress = items[0];
                this.Id = antiduress.Id;
                this.NormalAntiduress = antiduress.NormalAntiduress;
                this.DynamicAntiduress = antiduress.DynamicAntiduress;
                this.TuristicAntiduress = antiduress.TuristicAntiduress;
        }
    }
}
