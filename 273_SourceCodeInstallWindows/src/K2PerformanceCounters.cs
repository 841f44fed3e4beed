/*
 * Registers a fixed set of Windows performance counters under a category name the caller supplies,
 * and can remove that category again. CreateCounters builds the counter definitions, a mix of
 * 64-bit item counts and per-second rate counters, and passes them to CreateCounter. CreateCounter
 * replaces any existing category of the same name, so running setup again re-registers from these
 * definitions instead of failing. RemoveCounters deletes the category if it is present.
 */
using SourceCode.Install.Logging;
using System;
using System.Diagnostics;

namespace SourceCode.Install.Windows
{
    public static class K2PerformanceCounters
    {
        /// <summary>
        /// The description argument becomes the help text of the category as a whole, not of any
        /// single counter. Counter names must be unique within one category, so a new counter needs
        /// a name not already used in the collection.
        /// </summary>
        public static void CreateCounters(string category, string description)
        {
            Log.WriteIndent(String.Format("Start create performance counters for {0}", category));

            // NumberOfItems64 counters show a raw total or current value that the writing process
            // sets or increments. RateOfCountsPerSecond counters show the change in the raw count
            // divided by the time between two samples: a raw count that goes from 100 to 400 over
            // 3 seconds reads as 100 per second. The TCP rates use the 64-bit rate type and the
            // three process rates use the 32-bit type.
            CounterCreationDataCollection counters = new CounterCreationDataCollection {
               new CounterCreationData("TCP Connections Opened", "Number of TCP Connections opened for duration of CALRELIO.net Server running instance", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("TCP Connections Opened Per Second", "Number of TCP Connections opened per second", PerformanceCounterType.RateOfCountsPerSecond64),
               new CounterCreationData("TCP Concurrent Connections", "Number of Concurrent Client Connections for the CALRELIO.net Server running instance", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("TCP Bytes Sent Total", "Number of TCP Bytes sent for duration of CALRELIO.net Server running instance", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("TCP Bytes Sent Per Second", "Number of TCP Bytes sent per second", PerformanceCounterType.RateOfCountsPerSecond64),
               new CounterCreationData("TCP Bytes Received Total", "Number of TCP Bytes received for duration of CALRELIO.net Server running instance", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("TCP Bytes Received Per Second", "Number of TCP Bytes received per second", PerformanceCounterType.RateOfCountsPerSecond64),
               new CounterCreationData("Process Modules Loaded", "Number of Modules loaded by CALRELIO.net Server", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("Process Thread Count", "Number of Threads running in the CALRELIO.net Server Process", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("Process Memory Usage", "The CALRELIO.net Server Process' Memory Usage in Bytes", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Started", "Number of CALRELIO Processes started by the CALRELIO.net Server", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Worklist Opens", "Number of worklists opened by the CALRELIO.net Server", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Worklist Items Finished", "Number of Worklist Items Finished by the CALRELIO.net Server", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Started Per Second", "Number of CALRELIO Processes started per second by the CALRELIO.net Server", PerformanceCounterType.RateOfCountsPerSecond32),
               new CounterCreationData("CALRELIO Worklist Opens Per Second", "Number of worklists opened per second by the CALRELIO.net Server", PerformanceCounterType.RateOfCountsPerSecond32),
               new CounterCreationData("CALRELIO Worklist Items Finished Per Second", "Number of Worklist Items Finished per second by the CALRELIO.net Server", PerformanceCounterType.RateOfCountsPerSecond32),
               new CounterCreationData("CALRELIO Processes Total Error", "Total Number of CALRELIO Processes In Error State (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Running", "Total Number of CALRELIO Processes In Running State (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Active", "Total Number of CALRELIO Processes In Active State (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Stopped", "Total Number of CALRELIO Processes In Stopped State (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Deleted", "Total Number of CALRELIO Processes In Deleted State, with logs preserved (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Completed", "Total Number of CALRELIO Processes Completed (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Processes Total Escalated", "Total Number of CALRELIO Processes that reached an Escalatation (From CALRELIO Log DB)", PerformanceCounterType.NumberOfItems64),
               new CounterCreationData("CALRELIO Process Total WaitStart", "Total Number of CALRELIO Processes waiting on a Start Rule (From CALRELIO Transaction DB)", PerformanceCounterType.NumberOfItems64)
            };

            // The count logged here is 24, one for each entry above, so it changes whenever a
            // definition is added or removed.
            Log.Write(String.Format("Added {0} counters to collection;", counters.Count));

            CreateCounter(category, description, counters);

            Log.WriteUnindent(String.Format("End create performance counters for {0}", category));
        }

        /// <summary>
        /// The counter set of an existing category cannot be changed, so the old category is
        /// deleted first to make new definitions take effect. Any instances or values held by the
        /// old category are lost when it is deleted.
        /// </summary>
        private static void CreateCounter(string category, string description, CounterCreationDataCollection counters)
        {
            if (PerformanceCounterCategory.Exists(category)) {
                PerformanceCounterCategory.Delete(category);
            }
            // MultiInstance lets each writer open its own named instance of every counter, so
            // several processes can report separate values under the same category.
            PerformanceCounterCategory.Create(category, description, PerformanceCounterCategoryType.MultiInstance, counters);
            Log.Write(String.Format("Created '{0}' with '{1}' counters", category, counters.Count));
        }

        /// <summary>
        /// If the category is absent, nothing is deleted but the removal message is still logged.
        /// This lets uninstall call the method whether or not setup created the category.
        /// </summary>
        public static void RemoveCounters(string category)
        {
            if (PerformanceCounterCategory.Exists(category)) {
                PerformanceCounterCategory.Delete(category);
            }
            Log.Write(String.Format("Removed '{0}' from collection", category));
        }
    }
}
