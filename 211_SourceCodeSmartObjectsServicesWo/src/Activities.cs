/*
 * Typed collection of Activity objects on top of CollectionBase. Add, Remove and the indexer pass
 * straight to InnerList, and the indexer's getter casts each stored entry back to Activity. Both
 * constructors only store the workflow log DacSettings, and the string form first turns the
 * connection string into settings through HelperFunctions.
 */
using System.Collections;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class Activities : CollectionBase
    {
        #region Database Settings

        DacSettings _workflowLogDacSettings;

        #endregion
     
        public Activities(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }
        public Activities(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(Activity item)
        {
            InnerList.Add(item);
        }

        public void Remove(Activity item)
        {
            InnerList.Remove(item);
        }

        public Activity this[int i]
        {
            get { return (Activity)InnerList[i]; }
            set { InnerList[i] = value; }
        }
    }
}
