/*
 * A typed list of EventInstance objects built on CollectionBase, with typed Add, Remove and an
 * indexer in place of the untyped list members. Either constructor stores workflow-log
 * DacSettings; the string form first turns a connection string into settings through
 * HelperFunctions.
 */
using System;
using System.Collections.Generic;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class EventInstances : System.Collections.CollectionBase
    {
        #region Private Members

        /// <summary>
        /// Set once by the constructor and kept for the life of the collection.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public EventInstances(String workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public EventInstances(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="item"></param>
        public void Add(EventInstance item)
        {
            // Writing to InnerList skips CollectionBase's OnInsert and OnValidate hooks, so
            // nothing checks the item; a null is stored as it is.
            this.InnerList.Add(item);
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="item"></param>
        public void Remove(EventInstance item)
        {
            // ArrayList.Remove drops only the first item equal to the argument and does nothing if
            // none is found.
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// Index getter and setter
        /// </summary>
        public EventInstance this[int i]
        {
            // A wrong index throws ArgumentOutOfRangeException. The cast fails if something other
            // than an EventInstance was added through the untyped IList interface.
            get { return (EventInstance)InnerList[i]; }
            set { InnerList[i] = value; }
        }

        #endregion
    }
}
