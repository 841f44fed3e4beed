/*
 * Keeps a typed list of ActivityInstanceDestination items on top of CollectionBase, along with
 * workflow log data-access settings that are either passed in or built from a connection string.
 */
using System.Collections;

using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstanceDestinations : CollectionBase
    {
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Builds the settings from the connection string, then chains to the other constructor so
        /// both paths store them the same way.
        /// </summary>
        public ActivityInstanceDestinations(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public ActivityInstanceDestinations(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ActivityInstanceDestination item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ActivityInstanceDestination item)
        {
            this.InnerList.Remove(item);
        }

        public ActivityInstanceDestination this[int i]
        {
            // An index outside 0 to Count-1 throws from the inner list.
            get { return (ActivityInstanceDestination)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
    }
}
