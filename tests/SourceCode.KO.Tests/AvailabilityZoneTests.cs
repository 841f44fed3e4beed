using System;
using SourceCode.KO.AvailabilityZones;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// Escalation and start dates counted in a zone's working time: weekly hours, extra working
    /// dates and closed dates, forwards and backwards.
    /// </summary>
    public class AvailabilityZoneTests
    {
        [Fact]
        public void DurationsAreCountedInTheZonesWorkingTimeForwardsAndBackwards()
        {
            var zone = new AvailabilityZone { ZoneName = "Office", ZoneGMTOffset = (short)DateTimeOffset.Now.Offset.TotalHours };
            for (var day = DayOfWeek.Monday; day <= DayOfWeek.Friday; day++)
                zone.AvailabilityHoursList.Add(new AvailabilityHours(day, TimeSpan.FromHours(8), TimeSpan.FromHours(9)));
            // Saturday 8 June 2024 is worked from 10:00 to 12:00; Monday 10 June is closed.
            zone.AvailabilityDateList.Add(new AvailabilityDate(new DateTime(2024, 6, 8), "Stocktake", TimeSpan.FromHours(10), TimeSpan.FromHours(2), false));
            zone.AvailabilityDateList.Add(new AvailabilityDate(new DateTime(2024, 6, 10), "Holiday"));
            var server = new AvailabilityServer(Fake<IAvailabilityPersistance>.Create((name, args) =>
                name == "ZoneExists" ? (object)"Office".Equals(args[0]) : name == "ZoneLoad" ? zone : null));

            // Friday 16:00-17:00, Saturday 10:00-12:00, then Tuesday from 08:00; a past date is
            // asked for with a negative duration, as escalation rules do.
            Assert.Equal(new DateTime(2024, 6, 11, 9, 0, 0), server.ZoneCalculateEvent("Office", new DateTime(2024, 6, 7, 16, 0, 0), TimeSpan.FromHours(4)));
            Assert.Equal(new DateTime(2024, 6, 7, 16, 0, 0), server.ZoneCalculateEvent("Office", new DateTime(2024, 6, 11, 9, 0, 0), TimeSpan.FromHours(-4), CalculationOptions.CalculatePastDate));
            // An unknown zone, with no default zone either, counts plain time.
            Assert.Equal(new DateTime(2024, 6, 7, 20, 0, 0), server.ZoneCalculateEvent("Elsewhere", new DateTime(2024, 6, 7, 16, 0, 0), TimeSpan.FromHours(4)));
        }
    }
}
