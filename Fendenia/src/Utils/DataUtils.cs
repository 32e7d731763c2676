/*
 * Rounds doubles and floats to a given number of decimal places with midpoints away from zero, so
 * 2.5 becomes 3 rather than 2.
 */
using System;

namespace Fendenia.Utils
{
    public class DataUtils
    {
        public static double round(double value, int places)
        {
            return Math.Round(value, places, MidpointRounding.AwayFromZero);
        }
        public static float round(float value, int places)
        {
            return (float) Math.Round((double) value, places, MidpointRounding.AwayFromZero);
        }
    }
}
