/*
 * Turns product parts into sortable bin entries by looking up each part's bin in the local Realm
 * database. BinDecode holds the ranking data and defines the order in CompareTo, and BinPackaging
 * adds the source product part. decode runs two passes over the same parts: a municipality pass
 * that counts ordinary points and a circular-economy pass that counts green eco points. It then
 * sorts the combined list with CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Realms;

using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Utils;

namespace Fendenia.Models.Bins
{
    /// <summary>
    /// Ranking data for one entry: numPois counts the points of the kind the entry stands for, and
    /// isGreen marks entries that count green eco points.
    /// </summary>
    public class BinDecode : IComparable<BinDecode>
    {
        public RlmBin bin;
        public int numPois;
        public bool hasCalendar;
        public bool isGreen;
        public List<int> binIds;

        /// <summary>
        /// In an ascending sort the order is as follows. Entries that are not door-to-door, have no
        /// calendar and have no points come first. Door-to-door entries come before the rest. Next
        /// come entries with a calendar or no points, then green entries before non-green ones, and
        /// finally higher point counts.
        /// </summary>
        public int CompareTo(BinDecode other)
        {
            BinDecode rbd1 = this;
            BinDecode rbd2 = other;

            // When both sides match this test, they compare as equal.
            if (!rbd1.bin.isDoor2Door && !rbd1.hasCalendar && rbd1.numPois <= 0)
            {
                return (!rbd2.bin.isDoor2Door && !rbd2.hasCalendar && rbd2.numPois <= 0) ? 0 : -1;
            }

            if (!rbd2.bin.isDoor2Door && !rbd2.hasCalendar && rbd2.numPois <= 0)
            {
                return 1;
            }

            if (rbd1.bin.isDoor2Door)
            {
                if (!rbd2.bin.isDoor2Door)
                {
                    return -1;
                }
            }
            else if (rbd2.bin.isDoor2Door)
            {
                return 1;
            }

            // Because door-to-door was settled above, reaching here means both have the same
            // door-to-door state.
            if (rbd1.hasCalendar || rbd1.numPois <= 0)
            {
                if (!(rbd2.hasCalendar || rbd2.numPois <= 0))
                {
                    return -1;
                }
            }
            else if (rbd2.hasCalendar || rbd2.numPois <= 0)
            {
                return 1;
            }

            if (rbd1.isGreen)
            {
                if (rbd2.isGreen)
                {
                    if (rbd2.numPois == rbd1.numPois)
                    {
                        return 0;
                    }

                    // Higher counts sort earlier: with 3 points here and 5 on the other side this
                    // returns 1, so the 5-point entry goes first.
                    if (rbd1.numPois < rbd2.numPois)
                    {
                        return 1;
                    }

                    return -1;
                }
                else
                {
                    return -1;
                }
            }

            if (rbd2.isGreen)
            {
                return 1;
            }

            if (rbd2.numPois == rbd1.numPois)
            {
                return 0;
            }

            if (rbd1.numPois < rbd2.numPois)
            {
                return 1;
            }

            return -1;
        }
    }

    public class BinPackaging : BinDecode
    {
        private const string TAG = "BinPackaging";

        public ApiProductPart productPart;

        public static List<BinPackaging> decode(List<ApiProductPart> productParts)
        {
            #region insert productPartsBins in List<int> binIds

            List<int> binIds = new List<int>();
            foreach (ApiProductPart productPart in productParts)
            {
                binIds.Add(productPart.vBinId);
            }
            #endregion

            // A part whose bin has both ordinary and green points yields two entries, one from
            // each pass, and the sort may place them apart.
            List<BinPackaging> list = decodeMunicipality(productParts);
            list.AddRange(decodeCircularEconomy(productParts));
            if (list.Count > 1)
            {
                // List.Sort with no comparer uses BinDecode.CompareTo through IComparable.
                list.Sort();
            }
            return list;
        }

        private static List<BinPackaging> decodeMunicipality(List<ApiProductPart> productParts)
        {
            var packaging = new List<BinPackaging>();
            var rlm = RlmDb.getInstance();
            foreach (var pp in productParts)
            {
                // Parts whose vBinId has no matching RlmBin are dropped, so the result can be
                // shorter than the input.
                var bin = rlm.Find<RlmBin>(pp.vBinId);
                if (bin != null)
                {
                    var bp = new BinPackaging();
                    bp.bin = bin;
                    bp.productPart = pp;
                    // Only non-green points are counted, and the entry is kept even at zero,
                    // leaving CompareTo to rank it by its door-to-door and calendar state.
                    bp.numPois = bin.pois.Where(p => p.isGreenEcoPoint == false).Count();
                    // True when NextCalendarEntry returns an entry for this bin id.
                    bp.hasCalendar = RlmCalendarEntry.NextCalendarEntry(bin.binId) != null;
                    bp.isGreen = false;

                    packaging.Add(bp);
                }
            }

            return packaging;
        }

        private static List<BinPackaging> decodeCircularEconomy(List<ApiProductPart> productParts)
        {
            var packaging = new List<BinPackaging>();
            var rlm = RlmDb.getInstance();
            foreach (var pp in productParts)
            {
                var bin = rlm.Find<RlmBin>(pp.vBinId);
                if (bin != null)
                {
                    int numGreenPOIs = bin.pois.Where(p => p.isGreenEcoPoint == true).Count();
                    // Unlike the municipality pass, an entry is created only when the bin has at
                    // least one green eco point, so a green entry never has a zero numPois.
                    if (numGreenPOIs > 0)
                    {
                        var ce = new BinPackaging();
                        ce.bin = bin;
                        ce.productPart = pp;
                        ce.numPois = numGreenPOIs;
                        ce.hasCalendar = RlmCalendarEntry.NextCalendarEntry(bin.binId) != null;
                        ce.isGreen = true;

                        packaging.Add(ce);
                    }
                }
            }

            return packaging;
        }
    }
}
