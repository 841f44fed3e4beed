/*
 * Describes a workflow and its steps in a form that XmlSerializer can read and write. Names, type
 * and steps become XML attributes and elements, while the system name, category, settings and
 * process name are kept out of the XML. Enum values travel as strings through the lowercase
 * workflowType and type properties, which convert to and from WorkflowType and WorkflowStepType.
 * The process name is available only after SetProcessName has been called.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    class IntermediateWorkflow
    {
        [XmlIgnore]
        protected string _processName;

        [XmlAttribute("friendlyName")]
        public string FriendlyName;

        [XmlAttribute("systemName")]
        public string ObjectName;

        [XmlIgnore]
        public string SystemName;

        [XmlIgnore]
        public string DesignerCategory;

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws on a name that is not a WorkflowType
        /// member, so XML with an unknown value fails to load.
        /// </summary>
        [XmlAttribute("workflowType")]
        public string workflowType
        {
            get
            {
                return WorkflowType.ToString();
            }
            set
            {
                WorkflowType = (WorkflowType)System.Enum.Parse(typeof(WorkflowType), value);
            }
        }

        [XmlIgnore]
        public string ProcessName
        {
            get { return _processName; }
        }

        /// <summary>
        /// Removes whatever Constants.RegexNonAlphaNumericSpace matches from the app display name,
        /// then joins the result to the workflow system name with a backslash; ProcessName stays
        /// null until this runs.
        /// </summary>
        public void SetProcessName(string appDisplayName, string workflowSystemName)
        {
            _processName = $@"{Constants.RegexNonAlphaNumericSpace.Replace(appDisplayName, "")}\{workflowSystemName}";
        }

        [XmlArray("steps")]
        [XmlArrayItem("step", typeof(IntermediateWorkflowStep))]
        public List<IntermediateWorkflowStep> Steps = new List<IntermediateWorkflowStep>();

        [XmlIgnore]
        public WorkflowType WorkflowType;

        [XmlIgnore]
        public WorkflowCreatorInput Settings;
    }

    internal class IntermediateWorkflowStep
    {
        [XmlAttribute("friendlyName")]
        public string FriendlyName;

        [XmlAttribute("systemName")]
        public string SystemName;

        /// <summary>
        /// Same string round trip as workflowType, so an unknown step type name throws during
        /// deserialization.
        /// </summary>
        [XmlAttribute("type")]
        public string type
        {
            get
            {
                return Type.ToString();
            }
            set
            {
                Type = (WorkflowStepType)System.Enum.Parse(typeof(WorkflowStepType), value);
            }
        }

        [XmlIgnore]
        public WorkflowStepType Type;

        /// <summary>
        /// Nested lists: each inner list is written as a value element holding one column element
        /// per XmlValue.
        /// </summary>
        [XmlArray("defaultValues")]
        [XmlArrayItem("value", typeof(List<XmlValue>))]
        [XmlArrayItem("column", typeof(XmlValue), NestingLevel = 1)]
        public List<List<XmlValue>> DefaultValues;
    }
}
