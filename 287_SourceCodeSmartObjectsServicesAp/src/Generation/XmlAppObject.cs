namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{

    /// The App Object
    [System.Xml.Serialization.XmlRootAttribute("application")]
    public class XmlAppObject
    {
        /// The App Detail node section
        public XmlAppDetail detail;

        /// The Smartobject list section
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("smartObject", typeof(XmlSmartObject))]
        public System.Collections.Generic.List<XmlSmartObject> smartObjects;

        /// The Question list section
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("question", typeof(XmlQuestion))]
        public System.Collections.Generic.List<XmlQuestion> questions;

        /// The WorkFlow node section
        public XmlWorkflow workflow;
    }

    /// The App details object
    public class XmlAppDetail
    {
        /// The details section
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", typeof(XmlValue))]
        public System.Collections.Generic.List<XmlValue> details;

        /// The App Addons section
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("add", typeof(XmlAppAddon))]
        public System.Collections.Generic.List<XmlAppAddon> appAddons;
    }

    /// The XmlAppAddon class
    public class XmlAppAddon
    {
        /// The name of the addon
        [System.Xml.Serialization.XmlAttribute()]
        public string name;
    }

    /// Smartobject Configuration
    public class XmlSmartObject
    {
        /// The SmartObject details node
        public XmlSmartObjectDetail detail;

        /// The SmartObject Property List
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("property", typeof(XmlProperty))]
        public System.Collections.Generic.List<XmlProperty> properties;
    }

    /// SmartObject Details node
    public class XmlSmartObjectDetail
    {
        /// The SmartObject DataSource that is the underlying detail
        [System.Xml.Serialization.XmlAttribute()]
        public string dataSource;

        /// The type of this SmartObject
        [System.Xml.Serialization.XmlAttribute()]
        public string appComponentType;

        /// The SmartObject Display Name
        [System.Xml.Serialization.XmlAttribute()]
        public string friendlyName;

        /// The Smartobject System Name (GUID)
        [System.Xml.Serialization.XmlAttribute()]
        public string systemName;

        /// The SmartObject Description
        [System.Xml.Serialization.XmlAttribute()]
        public string description;

        /// The column containg rows
        [System.Xml.Serialization.XmlAttribute()]
        public string idColumn;

        /// The amount of rows that are required for auto Forwarder generation
        [System.Xml.Serialization.XmlIgnore()]
        public int rowsRequired = 0;

        // <summary>The Parent Object which this smartobject is linked via recurcive relationship.</summary>
        /// <remarks>
        /// For example a Person Object relating to another person as a Direct report. 
        /// if the value is [Self] then the system name of the SmartObject will be used.
        /// </remarks>
        [System.Xml.Serialization.XmlAttribute()]
        public string parentObject;

        /// The SmartObject Default Record Values
        [System.Xml.Serialization.XmlArrayAttribute("defaultValues")]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", typeof(System.Collections.Generic.List<XmlValue>))]
        [System.Xml.Serialization.XmlArrayItemAttribute("column", typeof(XmlValue), NestingLevel = 1)]
        public System.Collections.Generic.List<System.Collections.Generic.List<XmlValue>> defaultValues;

        /// Gets the RowsRequired amount
        [System.Xml.Serialization.XmlAttribute("rowsRequired")]
        public string rowsRequiredXml
        {
            // The serializer reads this string attribute and the XmlIgnore int holds the parsed
            // value, so code can use a number while the XML stays text.
            get
            {
                // Writes the number back out as a plain integer, so a value of 0 still appears as
                // rowsRequired="0" when the object is serialized.
                return rowsRequired.ToString();
            }
            // Only runs while deserializing when the attribute is present; if it is absent,
            // rowsRequired keeps its default of 0.
            set
            {
                // int.Parse throws on an empty or non-numeric attribute or one beyond the int
                // range, which stops deserialization of the whole document; "3" gives 3.
                rowsRequired = int.Parse(value);
            }
        }
    }

    /// A value and its given name
    public class XmlValue
    {
        /// The Value Name
        [System.Xml.Serialization.XmlAttribute()]
        public string name;

        /// The Actual Value
        [System.Xml.Serialization.XmlTextAttribute()]
        public string text;
    }

    /// A SmartObject property node
    public class XmlProperty
    {
        /// The friendly name or Caption of the Property
        [System.Xml.Serialization.XmlAttribute()]
        public string friendlyName;

        /// The system name of the property (Guid)
        [System.Xml.Serialization.XmlAttribute()]
        public string systemName;

        /// The type of the property (The CLR Type)
        [System.Xml.Serialization.XmlAttribute()]
        public string k2Type;

        /// The description of the property
        [System.Xml.Serialization.XmlAttribute()]
        public string description;

        /// Is the property the col used to uniquly ident each row or record?
        [System.Xml.Serialization.XmlAttribute()]
        public string isPrimaryColumn;

        /// Is the property one which should be shown in List or search views?
        [System.Xml.Serialization.XmlAttribute()]
        public string isListColumn;

        /// Is the property required?
        [System.Xml.Serialization.XmlAttribute()]
        public string isRequired;

        /// F Property is required do we add a required forwarder form and views to the process?
        [System.Xml.Serialization.XmlAttribute()]
        public string relatedLookup;
    }

    /// Represent a Bulk Task
    public class XmlWorkflow
    {
        /// The bulk task type
        [System.Xml.Serialization.XmlAttribute()]
        public string workflowType;

        /// The displayname of the workflow
        [System.Xml.Serialization.XmlAttribute()]
        public string friendlyName;

        /// The system name of the workflow
        [System.Xml.Serialization.XmlAttribute()]
        public string systemName;

        /// The workflow steps nodes
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("step", typeof(XmlWorkflowStep))]
        public System.Collections.Generic.List<XmlWorkflowStep> steps;
    }

    /// A workflow step node
    public class XmlWorkflowStep
    {
        /// The display name of the step
        [System.Xml.Serialization.XmlAttribute()]
        public string friendlyName;

        /// The system name of the step
        [System.Xml.Serialization.XmlAttribute()]
        public string systemName;

        /// The type of step
        [System.Xml.Serialization.XmlAttribute()]
        public string type;

        /// The default values to use to make up the task
        [System.Xml.Serialization.XmlArrayAttribute("defaultValues")]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", typeof(System.Collections.Generic.List<XmlValue>))]
        [System.Xml.Serialization.XmlArrayItemAttribute("column", typeof(XmlValue), NestingLevel = 1)]
        public System.Collections.Generic.List<System.Collections.Generic.List<XmlValue>> defaultValues;
    }

    /// A Question
    public class XmlQuestion
    {
        /// The Index in the question set
        [System.Xml.Serialization.XmlAttribute()]
        public string index;

        /// The Question Title
        [System.Xml.Serialization.XmlAttribute()]
        public string title;

        /// The Question Description
        [System.Xml.Serialization.XmlAttribute()]
        public string description;

        /// The question type
        [System.Xml.Serialization.XmlAttribute()]
        public string k2Type;

        /// The question sub type
        [System.Xml.Serialization.XmlAttribute()]
        public string subType;

        /// If Required by the user
        [System.Xml.Serialization.XmlAttribute()]
        public string isRequired;

        /// If User can select Other
        [System.Xml.Serialization.XmlAttribute()]
        public string otherRequired;

        /// The Options for this Question
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", typeof(XmlValue))]
        public System.Collections.Generic.List<XmlValue> options;

        /// The Other Value for this Question
        [System.Xml.Serialization.XmlArrayAttribute()]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", typeof(XmlValue))]
        public System.Collections.Generic.List<XmlValue> details;
    }
}
