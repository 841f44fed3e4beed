/*
 * Converts workflow management destinations into client Destination objects, one per entry, in the
 * same order; a null collection gives an empty result.
 */
using System;
using SourceCode.Workflow.Client;
using ManagementDestination = SourceCode.Workflow.Management.Destination;
using ManagementDestinations = SourceCode.Workflow.Management.Destinations;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class DestinationsExtensions
    {
        internal static Destinations ConvertToClient(this ManagementDestinations values)
        {
            var result = new Destinations();

            foreach (var value in values.EmptyIfNull())
            {
                result.Add(value.ConvertToClient());
            }

            return result;
        }

        /// <summary>
        /// DestinationType is mapped by enum name, ignoring case, and a name the client enum lacks
        /// makes Enum.Parse throw ArgumentException. Only Name and the type are copied.
        /// </summary>
        internal static Destination ConvertToClient(this ManagementDestination value)
        {
            return new Destination
            {
                Name = value.Name,
                DestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), value.DestinationType.ToString(), true)
            };
        }
    }
}
