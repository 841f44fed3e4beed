namespace SourceCode.WebDesigner.Authoring.Forms.SharePoint15
{
    using SourceCode.Workflow.Authoring;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Carries the values AddProcessDefinition uses beyond InputData; null or empty optional
    /// strings leave the matching wizard setting unset.
    /// </summary>
    public class ProcessDefintionInfo
    {
        /// <summary>
        /// The input data from Studio.
        /// </summary>
        public XmlDocument InputData { get; set; }

        /// <summary>
        /// The SharePoint event types.
        /// </summary>
        public string SharePointEventTypes { get; set; }

        /// <summary>
        /// The SharePoint event conditional start rules.
        /// </summary>
        public IEnumerable<XElement> SharePointEventConditionalStartRules { get; set; }

        /// <summary>
        /// The smart forms URL.
        /// </summary>
        public string SmartFormsURL { get; set; }

        /// <summary>
        /// The workflow start type.
        /// </summary>
        public string WorkflowStartType { get; set; }

        /// <summary>
        /// The value of this SharePoint workflow's folio.
        /// </summary>
        public string Folio { get; set; }

        /// <summary>
        /// The current deployment environment.
        /// </summary>
        public string CurrentEnvironment { get; set; }

        /// <summary>
        /// A reference to the dynamic event handler.
        /// </summary>
        public SourceCode.WebDesigner.DynamicEvents.DynamicEvents DynamicEvents { get; set; }

        /// <summary>
        /// A reference to the CALRELIO Smart Object server (this will be the CALRELIO server always).
        /// </summary>
        public K2Field SmartObjectServer { get; set; }

        /// <summary>
        /// The data context type.
        /// </summary>
        public string ContextType { get; set; }
    }
}
