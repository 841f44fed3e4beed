/*
 * Converts an availability zone between two layouts. The workflow API keeps every dated entry in
 * one AvailabilityDateList, while this service splits them into ExceptionDates (non-work) and
 * SpecialDates (work). Dates and hours go through the AvailabilityDate and AvailabilityHour
 * converters, so their parsing rules and range checks apply here too.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AvailabilityZone
    {
        #region Properties
        public AvailabilityDate[] ExceptionDates { get; set; }
        public AvailabilityDate[] SpecialDates { get; set; }
        public bool DefaultZone { get; set; }
        public string Description { get; set; }
        public int GMTOffset { get; set; }
        public AvailabilityHour[] Hours { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        #endregion Properties

        internal static AvailabilityZone Convert(SourceCode.Workflow.Management.AvailabilityZone value)
        {
            // The API list is converted twice and each copy is filtered on IsWorkDate, so each
            // entry lands in exactly one array. The ToArray calls below run these lazy
            // conversions.
            IEnumerable<AvailabilityDate> exceptionDates = AvailabilityDate.Convert(value.AvailabilityDateList);
            exceptionDates = exceptionDates.Where(x => !x.IsWorkDate);
            IEnumerable<AvailabilityDate> specialDates = AvailabilityDate.Convert(value.AvailabilityDateList);
            specialDates = specialDates.Where(x => x.IsWorkDate);

            return new AvailabilityZone
            {
                Id = value.ID,
                Name = value.ZoneName,
                Description = value.ZoneDescription,
                DefaultZone = value.DefaultZone,
                ExceptionDates = exceptionDates.ToArray(),
                SpecialDates = specialDates.ToArray(),
                GMTOffset = value.ZoneGMTOffset,
                Hours = AvailabilityHour.Convert(value.AvailabilityHoursList).ToArray()
            };
        }

        /// <summary>
        /// The array a date sits in decides its flag, overriding any IsWorkDate it already carried.
        /// This must happen before AvailabilityDate.Convert, which turns IsWorkDate into
        /// IsNonWorkDate. ToList copies only the array, so the flags are set on the caller's own
        /// date objects.
        /// </summary>
        internal static SourceCode.Workflow.Management.AvailabilityZone Convert(AvailabilityZone availabilityZone)
        {
            if (availabilityZone.SpecialDates != null)
            {
                availabilityZone.SpecialDates.ToList().ForEach(x => x.IsWorkDate = true);
            }

            if (availabilityZone.ExceptionDates != null)
            {
                availabilityZone.ExceptionDates.ToList().ForEach(x => x.IsWorkDate = false);
            }

            // Exception dates come first, then special dates. ToList forces conversion, so an
            // invalid time range throws here. Null date arrays and null Hours give empty lists.
            List<AvailabilityDate> totalDates = new List<AvailabilityDate>();
            if (availabilityZone.ExceptionDates != null)
            {
                totalDates.AddRange(availabilityZone.ExceptionDates);
            }

            if (availabilityZone.SpecialDates != null)
            {
                totalDates.AddRange(availabilityZone.SpecialDates);
            }

            return new SourceCode.Workflow.Management.AvailabilityZone()
            {
                ID = availabilityZone.Id,
                ZoneName = availabilityZone.Name,
                ZoneDescription = availabilityZone.Description ?? string.Empty,
                DefaultZone = availabilityZone.DefaultZone,
                ZoneGMTOffset = availabilityZone.GMTOffset,
                AvailabilityDateList = AvailabilityDate.Convert(totalDates).ToList(),
                AvailabilityHoursList = AvailabilityHour.Convert(availabilityZone.Hours).ToList()
            };
        }

        /// <summary>
        /// Converts each API zone lazily, in input order.
        /// </summary>
        internal static IEnumerable<AvailabilityZone> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.AvailabilityZone> values)
        {
            foreach (SourceCode.Workflow.Management.AvailabilityZone item in values.EmptyIfNull())
            {
                yield return AvailabilityZone.Convert(item);
            }
        }
    }
}
