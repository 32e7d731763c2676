namespace Fendenia.ViewModel
{
    /// <summary>
    /// Kind of a part detail (ApiProductPartDetailsNew.type). The screens name the map kinds in
    /// their own words: MAP_BIN is a collection-point map (POI); MAP_FILTER, POI_OWNED,
    /// POI_ECONOMIA_CIRCOLARE and PLAST_ECONOMY are the circular-economy map.
    /// </summary>
    public enum PartDetailsType
    {
        CALENDAR = 1,
        POI = 2,
        CIRCULAR_ECONOMY = 3,
        OTHER = 4,

        MAP_BIN = POI,
        MAP_FILTER = CIRCULAR_ECONOMY,
        POI_OWNED = CIRCULAR_ECONOMY,
        POI_ECONOMIA_CIRCOLARE = CIRCULAR_ECONOMY,
        PLAST_ECONOMY = CIRCULAR_ECONOMY,
    }
}
