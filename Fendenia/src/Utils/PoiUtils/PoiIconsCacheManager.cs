/*
 * Per-instance memory cache of map marker icons keyed by icon key, loaded on first use from
 * RlmPoiIcon rows in the database. A blank key, a missing row or a row without data yields the
 * default "map_pin" descriptor. That default is not cached, so such keys query the database again
 * on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Fendenia.Models.Db;
using Xamarin.Forms.GoogleMaps;

namespace Fendenia.Utils.PoiUtils
{
    public class PoiIconsCacheManager
    {
        private readonly Dictionary<string, BitmapDescriptor> _cache = new Dictionary<string, BitmapDescriptor>();

        public BitmapDescriptor GetIcon(string iconKey)
        {
            BitmapDescriptor icon;

            if (string.IsNullOrWhiteSpace(iconKey))
            {
                return BitmapUtils.GetBitmapDescriptor("map_pin");
            }

            if (_cache.TryGetValue(iconKey, out icon))
            {
                return icon;
            }

            RlmPoiIcon poiIconFromDb = RlmDb.getInstance().All<RlmPoiIcon>()
                .Where(i => i.key == iconKey)
                .FirstOrDefault();

            if (poiIconFromDb == null || poiIconFromDb.data == null)
            {
                return BitmapUtils.GetBitmapDescriptor("map_pin");
            }

            icon = BitmapUtils.GetBitmapDescriptorFromByteArray(poiIconFromDb.data);

            _cache[iconKey] = icon;

            return icon;
        }

        /// <summary>
        /// Drops only the in-memory descriptors, so the next GetIcon for a key reloads it from the
        /// database.
        /// </summary>
        public void ClearCache()
        {
            _cache.Clear();
        }
    }
}
