/*
 * Saves server data through the Realm model classes and checks what ends up stored for bins,
 * calendar entries and points of interest. xUnit builds a new instance for each test, so the
 * constructor empties the three tables and every test starts from no data. The helpers build API
 * objects, with days formatted as yyyy-MM-dd and times passed on as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Utils;
using Realms;
using Xunit;

namespace Fendenia.Tests
{
    public class ModelSaveTests
    {
        private static ApiVirtualBin Bin(int id, string desc) => new ApiVirtualBin { id = id, desc = desc, color = 0x336699 };

        private static ApiCalendarEntry Entry(int id, int bin, DateTime day, string start, string end, bool special = false, bool notifDisabled = false) =>
            new ApiCalendarEntry { id = id, vBinId = bin, day = day.ToString("yyyy-MM-dd"), start = start, end = end, isSpecial = special, isNotifDisabled = notifDisabled };

        public ModelSaveTests()
        {
            Realm realm = RlmDb.getInstance();
            // Entries and POIs are removed before bins, all in one write.
            realm.Write(() =>
            {
                realm.RemoveAll<RlmCalendarEntry>();
                realm.RemoveAll<RlmPoi>();
                realm.RemoveAll<RlmBin>();
            });
        }

        [Fact]
        public void CalendarSaveDropsOldAndInvalidEntriesAndSetsBinFlags()
        {
            Assert.True(RlmBin.SaveBins(new List<ApiVirtualBin> { Bin(1, "Carta"), Bin(2, "Vetro"), Bin(3, "Sfalci"), Bin(257, "Organico") }));
            DateTime nextWeek = DateTime.Today.AddDays(7);
            // Entry 2 is a month old, entry 3 ends at 06:00 before its unsigned 23:00 start, and
            // entry 5 names the unknown bin 99; all three are dropped.
            Assert.True(RlmCalendarEntry.SaveCalendar(new List<ApiCalendarEntry>
            {
                Entry(1, 1, nextWeek, "20:00", "23:00"),
                Entry(2, 2, DateTime.Today.AddDays(-30), "20:00", "23:00"),
                Entry(3, 2, nextWeek, "23:00", "06:00"),
                Entry(4, 3, nextWeek, "-20:00", "+06:00", special: true, notifDisabled: true),
                Entry(5, 99, nextWeek, "20:00", "23:00"),
            }));

            Realm realm = RlmDb.getInstance();
            var entries = realm.All<RlmCalendarEntry>().OrderBy(c => c.binId).ToList();
            Assert.Equal(new[] { 1, 3 }, entries.Select(e => e.binId));
            // The kept special entry has signed times: -20:00 starts the day before at 20:00 and
            // +06:00 ends the day after at 06:00.
            Assert.Equal(nextWeek.AddDays(-1).AddHours(20), entries[1].start.LocalDateTime);
            Assert.Equal(nextWeek.AddDays(1).AddHours(6), entries[1].end.LocalDateTime);

            RlmBin carta = realm.Find<RlmBin>(1), vetro = realm.Find<RlmBin>(2), sfalci = realm.Find<RlmBin>(3);
            // A bin with kept entries is in the calendar, and vetro, which lost its only entries,
            // is not. The special entry with notifications disabled marks its bin special, sets
            // the system flag and turns the bin's alarms off.
            Assert.True(carta.inCalendar && carta.notifEnabled && !carta.isSpecial);
            Assert.False(vetro.inCalendar);
            Assert.True(sfalci.inCalendar && sfalci.isSpecial && sfalci.sysNotifDisabled && !sfalci.notifEnabled);
            Assert.True(RlmCalendarEntry.HasCalendar());

            // The key holds the bin id in the start's low 8 bits, so bin 257 and bin 1 at the same
            // time get one key when the start has bit 8 set; both entries are kept.
            DateTime day = Enumerable.Range(7, 4).Select(d => DateTime.Today.AddDays(d))
                .First(d => (new DateTimeOffset(d.AddHours(20)).ToUnixTimeSeconds() & 0x100) != 0);
            // Saving replaces the earlier calendar, so a count of two means both colliding entries
            // were kept.
            Assert.True(RlmCalendarEntry.SaveCalendar(new List<ApiCalendarEntry> { Entry(1, 1, day, "20:00", "23:00"), Entry(2, 257, day, "20:00", "23:00") }));
            Assert.Equal(2, realm.All<RlmCalendarEntry>().Count());
        }

        [Fact]
        public void SavingBinsAgainKeepsTheCalendarLinkedAndUserChoices()
        {
            RlmBin.SaveBins(new List<ApiVirtualBin> { Bin(1, "Carta") });
            RlmCalendarEntry.SaveCalendar(new List<ApiCalendarEntry> { Entry(1, 1, DateTime.Today.AddDays(2), "20:00", "23:00") });
            // The user's choice to turn off bin 1's alarms must survive the next SaveBins.
            RlmBin.EnbaleBinAlarms(1, false);

            // The second save changes only the description.
            RlmBin.SaveBins(new List<ApiVirtualBin> { Bin(1, "Carta e cartone") });

            RlmBin bin = RlmDb.getInstance().Find<RlmBin>(1);
            Assert.Equal("Carta e cartone", bin.desc);
            Assert.False(bin.notifEnabled);
            RlmCalendarEntry next = RlmCalendarEntry.NextCalendarEntry(1);
            Assert.NotNull(next);
            // The entry's bin link and the bin's entry list both still lead to the saved bin.
            Assert.Same(bin, next.bin);
            Assert.Single(bin.calendarEntries);
        }

        [Fact]
        public void FailedPoiSaveKeepsThePreviousPoints()
        {
            RlmBin.SaveBins(new List<ApiVirtualBin> { Bin(1, "Carta") });
            // A POI's title comes from its main bin's description, as checked after the failed
            // save.
            Assert.True(RlmPoi.SavePois(new List<ApiPoi> { new ApiPoi { id = 10, vBinIdMain = 1, lat = 45, lon = 9 } }));

            // A repeated id makes the second save fail half way.
            Assert.False(RlmPoi.SavePois(new List<ApiPoi>
            {
                new ApiPoi { id = 20, vBinIdMain = 1 },
                new ApiPoi { id = 20, vBinIdMain = 1 },
            }));

            // The failed save leaves the earlier point, its title and the bin's link to it as they
            // were, so the save is all or nothing.
            RlmPoi kept = RlmDb.getInstance().All<RlmPoi>().Single();
            Assert.Equal(10, kept.poiId);
            Assert.Equal("Carta", kept.title);
            Assert.Single(RlmDb.getInstance().Find<RlmBin>(1).pois);
        }
    }
}
