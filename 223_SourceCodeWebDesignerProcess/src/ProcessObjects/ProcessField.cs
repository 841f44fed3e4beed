/*
 * Holds one process's names and id together with lists of its data fields, XML fields and item
 * references. It adds processReferences to what IProcessField requires.
 */
using SourceCode.Workflow.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;
using SourceCode.WebDesigner.Process.ProcessObjects.Interfaces;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Process.ProcessObjects
{
    public class ProcessField : IProcessField
    {
        public string processDisplayName { get; set; }
        public int? processIdentifier { get; set; }
        public string processSystemName { get; set; }
        public List<ProcessDataField> processDataFields { get; set; }
        public List<ProcessXMLField> processXMLFields { get; set; }
        public List<ItemReference> processReferences { get; set; }

        /// <summary>
        /// All three lists are created empty here, so callers can Add to them straight away without
        /// null checks. They stay non-null unless a caller assigns null through a setter.
        /// </summary>
        public ProcessField(string processDisplayName = null, int? processIdentifier = null, string processSystemName = null)
        {
            this.processDisplayName = processDisplayName;
            this.processSystemName = processSystemName;
            this.processIdentifier = processIdentifier;
            this.processDataFields = new List<ProcessDataField>();
            this.processXMLFields = new List<ProcessXMLField>();
            this.processReferences = new List<ItemReference>();
        }
    }
}
