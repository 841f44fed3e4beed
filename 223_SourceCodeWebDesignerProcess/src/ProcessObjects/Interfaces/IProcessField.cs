/*
 * Groups a process's identifying names and id with its data fields and XML fields.
 */
using SourceCode.Workflow.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Process.ProcessObjects.Interfaces
{
    public interface IProcessField
    {
        /// <summary>
        /// Members use lowercase names, and those names are part of the contract that ProcessField
        /// implements.
        /// </summary>
        List<ProcessDataField> processDataFields { get; set; }
        List<ProcessXMLField> processXMLFields { get; set; }
        int? processIdentifier { get; set; }
        string processDisplayName { get; set; }
        string processSystemName { get; set; }
    }
}
