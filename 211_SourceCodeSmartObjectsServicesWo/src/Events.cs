/*
 * A typed list of Event objects built on CollectionBase, with typed Add, Remove and an indexer.
 * Either constructor stores workflow-log DacSettings; the string form first builds settings from a
 * connection string through HelperFunctions.
 */
using System;
using System.Collections.Generic;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class Events : System.Collections.CollectionBase
    {
        #region Private Members

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public Events(String workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public Events(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="item"></param>
        public void Add(Event item)
        {
            // InnerList bypasses CollectionBase's OnInsert and OnValidate hooks, so items go in
            // unchecked.
            this.InnerList.Add(item);
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="item"></param>
        public void Remove(Event item)
        {
            // Removes the first equal item; a missing item is ignored.
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// Index getter and setter
        /// </summary>
        public Event this[int i]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
            // ArrayList.
            get { return (Event)InnerList[i]; }
            set { InnerList[i] = value; }
        }

        #endregion
    }
}
