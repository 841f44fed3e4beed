/*
 * Keeps a typed list of ProcessXML items on top of CollectionBase, together with the data-access
 * settings for the workflow log database that either constructor supplies.
 */
using System.Collections;
using System.Collections.Generic;

using SourceCode.Data;
using SourceCode.Workflow.Client;
using SourceCode.HostClientAPI;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ProcessXMLCollection : CollectionBase
    {
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Builds settings from the connection string and passes them to the other constructor, so
        /// both constructors store the settings the same way.
        /// </summary>
        public ProcessXMLCollection(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public ProcessXMLCollection(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public void Add(ProcessXML item)
        {
            InnerList.Add(item);
        }

        public void Remove(ProcessXML item)
        {
            // Removes only the first matching item and does nothing if the item is absent.
            InnerList.Remove(item);
        }

        public ProcessXML this[int i]
        {
            get { return (ProcessXML)InnerList[i]; }
            set { InnerList[i] = value; }
        }
    }
}
