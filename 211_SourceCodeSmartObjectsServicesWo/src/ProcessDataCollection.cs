using System;
using System.Collections.Generic;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// ProcessDataCollection is obsolete, Consider using the Process Data service instead
    /// </summary>
    [Obsolete("ProcessDataCollection is obsolete, Consider using the Process Data service instead")]
    public class ProcessDataCollection : System.Collections.CollectionBase
    {
        #region Private Members

        /// <summary>
        /// Kept with the list; GetProcessData passes the settings its items share.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessDataCollection(String workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public ProcessDataCollection(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="item"></param>
        public void Add(ProcessData item)
        {
            // Only ProcessData items can enter through this typed method.
            this.InnerList.Add(item);
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ProcessData item)
        {
            // Removes the first item equal to the argument; ProcessData has no Equals override
            // here, so that means the same instance. An absent item is ignored.
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// Index getter and setter
        /// </summary>
        public ProcessData this[int i]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return (ProcessData)InnerList[i]; }
            // Writes InnerList directly, so CollectionBase's OnSet and OnValidate hooks do not
            // run.
            set { InnerList[i] = value; }
        }

        #endregion
    }
}
