/*
 * Checks rules of the shared code with fixed inputs: barcode check digits, parsing of calendar
 * days and signed times, the wording of an entry's timing, and the expiry windows kept in the
 * jprfs preferences. The tests stand alone, except that the expiry test writes the shared
 * preference store directly.
 */
using System;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Fendenia.Utils;
using Xamarin.Essentials;
using Xunit;

namespace Fendenia.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void CheckDigitIsRecomputedForEachLength()
        {
            Assert.Equal("4006381333931", BarcodeCheckDigitVerifier.CalcCheckDigit("4006381333931"));
            // The last digit is ignored and recomputed, so the code with a wrong final 9 comes
            // back ending in 1, the same as the valid code above.
            Assert.Equal("4006381333931", BarcodeCheckDigitVerifier.CalcCheckDigit("4006381333939"));
            Assert.Equal("96385074", BarcodeCheckDigitVerifier.CalcCheckDigit("96385074"));
            Assert.Equal("036000291452", BarcodeCheckDigitVerifier.CalcCheckDigit("036000291450"));
            // A 5-digit code is rejected; Assert.Throws matches only the exact type Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => BarcodeCheckDigitVerifier.CalcCheckDigit("12345"));
        }

        [Fact]
        public void TimeSignsMoveTheDayAndShortHoursArePadded()
        {
            DateTimeOffset day = CalendarDateUtils.ParseDay("2026-03-10");
            Assert.Equal(new DateTime(2026, 3, 10), day.LocalDateTime);

            // A leading minus moves the time to the day before and a plus to the day after. The
            // one-digit hour is accepted, so -7:30 on 10 March gives 9 March 07:30.
            DateTimeOffset before = CalendarDateUtils.ParseTime(day, "-7:30", "08:00");
            Assert.Equal(new DateTime(2026, 3, 9, 7, 30, 0), before.DateTime);
            DateTimeOffset after = CalendarDateUtils.ParseTime(day, "+21:05", "08:00");
            Assert.Equal(new DateTime(2026, 3, 11, 21, 5, 0), after.DateTime);
            // A blank time falls back to the given default, here 08:00 on the same day.
            Assert.Equal(new DateTime(2026, 3, 10, 8, 0, 0), CalendarDateUtils.ParseTime(day, " ", "08:00").DateTime);
            // Only the yyyy-MM-dd form is accepted for a day.
            Assert.Throws<FormatException>(() => CalendarDateUtils.ParseDay("10/03/2026"));
        }

        [Fact]
        public void EventTimingTellsTheDayBeforeOrAfterAndUsesTheSpecialBinsWording()
        {
            DateTimeOffset day = CalendarDateUtils.ParseDay("2026-03-10");
            RlmCalendarEntry Entry(bool special, string start, string end) => new RlmCalendarEntry
            {
                bin = new RlmBin { isSpecial = special }, day = day,
                startStr = start, start = start == null ? day : CalendarDateUtils.ParseTime(day, start, "08:00"),
                endStr = end, end = end == null ? day : CalendarDateUtils.ParseTime(day, end, "22:00"),
            };

            // A non-special entry from -20:00 to 06:00: the expected text is built from resources
            // 1, 4 and 3 around the two times and ends with a space.
            Assert.Equal($"{AppResources.CalendarioEsposizione_1} 20:00 {AppResources.CalendarioEsposizione_4} {AppResources.CalendarioEsposizione_3} 06:00 ",
                CalendarDateUtils.GetEventTiming(Entry(false, "-20:00", "06:00")));
            string until = AppResources.CalendarioEsposizione_7;
            // A special entry with no start uses resource 7 with its first letter upper-cased,
            // then the end time and resource 5.
            Assert.Equal($"{char.ToUpper(until[0])}{until.Substring(1)} 06:00 {AppResources.CalendarioEsposizione_5}",
                CalendarDateUtils.GetEventTiming(Entry(true, null, "+06:00")));
        }

        [Fact]
        public void ExpiriesStartAtTheirLimit()
        {
            // Writing timestamps straight into the jprfs store sets each age; MinValue is far past
            // any limit.
            Preferences.Set("connector_last_update", DateTime.MinValue, "jprfs");
            Assert.True(PrefsHelper.HasConnectorExpired());
            PrefsHelper.SetConnectorUpdateDate();
            Assert.False(PrefsHelper.HasConnectorExpired());
            // An age of exactly seven days already counts as expired.
            Preferences.Set("connector_last_update", DateTime.UtcNow.AddDays(-7), "jprfs");
            Assert.True(PrefsHelper.HasConnectorExpired());

            PrefsHelper.SetCommunicationsUpdateDate();
            Assert.False(PrefsHelper.HaveCommunicationsExpired());
            // Ten minutes old is already past the communications limit.
            Preferences.Set("communications_last_update", DateTime.UtcNow.AddMinutes(-10), "jprfs");
            Assert.True(PrefsHelper.HaveCommunicationsExpired());

            // At 29 minutes the POI cache is still fresh and at 30 it has expired, which places
            // its limit between the two.
            Preferences.Set("pois_last_update", DateTime.UtcNow.AddMinutes(-29), "jprfs");
            Assert.False(PrefsHelper.HasPOIsCacheExpired());
            Preferences.Set("pois_last_update", DateTime.UtcNow.AddMinutes(-30), "jprfs");
            Assert.True(PrefsHelper.HasPOIsCacheExpired());
        }
    }
}
