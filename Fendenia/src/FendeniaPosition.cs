/*
 * Keeps one shared position (latitude, longitude, accuracy) behind a lock. The getter creates it
 * with zeros if it was never set, and returns a copy. The setter creates it if needed and
 * overwrites all three fields.
 */
using Xamarin.Forms;

namespace Fendenia
{
    public class FendeniaPosition
    {
        public float lat { get; set; }
        public float lon { get; set; }
        public float acc { get; set; }
    }

    public class Globals
    {
        private static FendeniaPosition _CurrentPosition = null;
        public static FendeniaPosition CurrentPosition
        {
            get
            {
                lock(typeof(FendeniaPosition))
                {
                    if (_CurrentPosition == null)
                    {
            			_CurrentPosition = new FendeniaPosition();
			            _CurrentPosition.lat = 0f;
			            _CurrentPosition.lon = 0f;
                        _CurrentPosition.acc = 0f;
                    }
                    // A copy is returned, so changing the result's fields never alters the shared
                    // position.
                    return new FendeniaPosition()
                    {
                        lat = _CurrentPosition.lat,
                        lon = _CurrentPosition.lon,
                        acc = _CurrentPosition.acc
                    };
                }
            }
        }

        public static void CurrentPositionSet(float lat, float lon, float acc)
        {
            // This locks the same object as the getter, so a reader never sees lat updated while
            // lon and acc are still old.
            lock(typeof(FendeniaPosition))
            {
                if (_CurrentPosition == null)
                {
                    _CurrentPosition = new FendeniaPosition();
                }
                _CurrentPosition.lat = lat;
                _CurrentPosition.lon = lon;
                _CurrentPosition.acc = acc;
            }
        }
    }
}
