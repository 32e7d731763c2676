/*
 * Pairs an integer POI id with a string icon key, both held as public fields.
 */
namespace Fendenia.Models.Pois {
  public class PoiMarkerData {
    public int poiId;
    public string iconKey;
  }
}
