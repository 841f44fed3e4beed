/*
 * Types that XmlSerializer maps to a process definition document. A process root holds SmartObject
 * settings, data fields, item references and activities. Each activity lists its parents and its
 * events, and each event may carry destinations, SmartObject call details, a timer, mail or form
 * details, outcomes and an outcome rule. SmODetails is the shared shape for a SmartObject method
 * call with its input and output property mappings, and events, destinations, form details and
 * specific-date timers all reuse it. Nearly every value is a string attribute; the serializer
 * converts only PositionX, PositionY and IsListMethod.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions
{
    /// <summary>
    /// XmlRoot sets the element name only when this type is the top-level object being serialized.
    /// Inside a Process, the XmlArrayItem on smartObjectSettings names the item instead.
    /// </summary>
    [XmlRoot(ElementName = "smartObjectSettings")]
    public class SmartObjectSetting
    {
        /// <summary>
        /// Every field here is an attribute kept as text, including guid, which is not parsed into
        /// a Guid.
        /// </summary>
        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlAttribute(AttributeName = "guid")]
        public string Guid;

        [XmlAttribute(AttributeName = "loadMethod")]
        public string LoadMethod;

        [XmlAttribute(AttributeName = "saveMethod")]
        public string SaveMethod;

        [XmlAttribute(AttributeName = "titleProperty")]
        public string TitleProperty;
    }
    /// <summary>
    /// One named value with a type, all stored as attribute text, for example &lt;dataField
    /// name="Status" type="Text" value="New"/&gt;.
    /// </summary>
    [XmlRoot(ElementName = "dataField")]
    public class DataField
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlAttribute(AttributeName = "value")]
        public string Value;
    }
    [XmlRoot(ElementName = "recipient")]
    public class Recipient
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type;
    }

    /// <summary>
    /// A destination nests its SmartObject details as a child element, while type and
    /// referenceEvent stay attributes.
    /// </summary>
    [XmlRoot(ElementName = "destination")]
    public class Destination
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlElement(ElementName = "smODetails")]
        public SmODetails SmODetails;

        [XmlAttribute(AttributeName = "referenceEvent")]
        public string ReferenceEvent;
    }

    [XmlRoot(ElementName = "body")]
    public class Body
    {
        [XmlAttribute(AttributeName = "template")]
        public string Template;
    }

    /// <summary>
    /// A parent is identified by name and outcome. portIndex is a string attribute, so the
    /// serializer accepts any text there.
    /// </summary>
    [XmlRoot(ElementName = "parent")]
    public class Parent
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "outcome")]
        public string Outcome;

        [XmlAttribute(AttributeName = "portLocation")]
        public string PortLocation;

        [XmlAttribute(AttributeName = "portIndex")]
        public string PortIndex;
    }

    [XmlRoot(ElementName = "mailDetails")]
    public class MailDetails
    {
        [XmlElement(ElementName = "subject")]
        public string Subject;

        [XmlElement(ElementName = "body")]
        public Body Body;

        /// <summary>
        /// An [XmlArray] with no name uses the field name as its wrapper element, so recipients
        /// serialize as &lt;recipients&gt;&lt;recipient type="..."/&gt;&lt;/recipients&gt;. The
        /// lowercase field names on the other lists become wrapper names in the same way.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("recipient", typeof(Recipient))]
        public List<Recipient> recipients;
    }

    [XmlRoot(ElementName = "formDetails")]
    public class FormDetails
    {
        [XmlElement(ElementName = "smODetails")]
        public SmODetails SmODetails;
    }

    [XmlRoot(ElementName = "outcomeRule")]
    public class OutcomeRule
    {
        [XmlAttribute(AttributeName = "ifStatement")]
        public string IfStatement;

        [XmlAttribute(AttributeName = "thenStatement")]
        public string ThenStatement;

        [XmlAttribute(AttributeName = "elseStatement")]
        public string ElseStatement;

        [XmlAttribute(AttributeName = "type")]
        public string Type;
    }

    /// <summary>
    /// An outcome has the same name and port attributes as Parent and adds parentOutcome, all kept
    /// as text.
    /// </summary>
    [XmlRoot(ElementName = "outcome")]
    public class Outcome
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "portLocation")]
        public string PortLocation;

        [XmlAttribute(AttributeName = "portIndex")]
        public string PortIndex;

        [XmlAttribute(AttributeName = "parentOutcome")]
        public string ParentOutcome;
    }
    /// <summary>
    /// waitFor is text. The specificDateConfig child is written only when it is set, because
    /// XmlSerializer omits null element members.
    /// </summary>
    [XmlRoot(ElementName = "timerConfig")]
    public class TimerConfig
    {
        [XmlAttribute(AttributeName = "waitFor")]
        public string WaitFor;

        [XmlElement(ElementName = "specificDateConfig")]
        public SpecificDateConfig SpecificDateConfig;
    }

    [XmlRoot(ElementName = "specificDateConfig")]
    public class SpecificDateConfig
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlAttribute(AttributeName = "referenceEvent")]
        public string ReferenceEvent;

        [XmlAttribute(AttributeName = "propertyName")]
        public string PropertyName;

        [XmlElement(ElementName = "smODetails")]
        public SmODetails SmODetails;
    }

    [XmlRoot(ElementName = "inputValue")]
    public class InputValue
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "value")]
        public string Value;
    }

    /// <summary>
    /// Pairs one SmartObject property name with a single inputValue child that supplies its value.
    /// </summary>
    [XmlRoot(ElementName = "inputMapping")]
    public class InputMapping
    {
        [XmlElement(ElementName = "inputValue")]
        public InputValue InputValue;

        [XmlAttribute(AttributeName = "smOPropertyName")]
        public string SmOPropertyName;
    }

    [XmlRoot(ElementName = "target")]
    public class Target
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "type")]
        public string Type;
    }
    /// <summary>
    /// Maps one SmartObject property to a target child that has a name and a type.
    /// </summary>
    [XmlRoot(ElementName = "outputMapping")]
    public class OutputMapping
    {
        [XmlAttribute(AttributeName = "smOPropertyName")]
        public string SmOPropertyName;

        [XmlElement(ElementName = "target")]
        public Target Target;
    }

    [XmlRoot(ElementName = "smODetails")]
    public class SmODetails
    {
        /// <summary>
        /// inputMappings and outputMappings serialize under wrapper elements with those exact
        /// names, and a null list writes no wrapper.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("inputMapping", typeof(InputMapping))]
        public List<InputMapping> inputMappings;

        [XmlArray]
        [XmlArrayItem("outputMapping", typeof(OutputMapping))]
        public List<OutputMapping> outputMappings;

        [XmlAttribute(AttributeName = "methodName")]
        public string MethodName;

        [XmlAttribute(AttributeName = "guid")]
        public string GUID;

        [XmlAttribute(AttributeName = "name")]
        public string Name;

        /// <summary>
        /// IsListMethod is a bool, so the attribute must read "true", "false", "1" or "0". Any
        /// other text makes deserialization fail, and a missing attribute leaves it false.
        /// </summary>
        [XmlAttribute(AttributeName = "isListMethod")]
        public bool IsListMethod;
    }

    /// <summary>
    /// An event can hold destinations, SmartObject details, a timer, mail and form details,
    /// outcomes and an outcome rule. The type itself does not limit which of these are filled.
    /// </summary>
    [XmlRoot(ElementName = "event")]
    public class Event
    {
        [XmlArray]
        [XmlArrayItem("destination", typeof(Destination))]
        public List<Destination> destinations;

        [XmlElement(ElementName = "smODetails")]
        public SmODetails SmODetails;

        [XmlElement(ElementName = "timerConfig")]
        public TimerConfig TimerConfig;

        [XmlElement(ElementName = "mailDetails")]
        public MailDetails MailDetails;

        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "type")]
        public string Type;

        [XmlAttribute(AttributeName = "wizardID")]
        public string WizardID;

        [XmlAttribute(AttributeName = "icon")]
        public string Icon;

        [XmlElement(ElementName = "formDetails")]
        public FormDetails FormDetails;

        [XmlArray]
        [XmlArrayItem("outcome", typeof(Outcome))]
        public List<Outcome> outcomes;

        [XmlElement(ElementName = "outcomeRule")]
        public OutcomeRule OutcomeRule;
    }

    [XmlRoot(ElementName = "activity")]
    public class Activity
    {
        [XmlArray]
        [XmlArrayItem("parent", typeof(Parent))]
        public List<Parent> parents;

        [XmlArray]
        [XmlArrayItem("event", typeof(Event))]
        public List<Event> events;

        [XmlAttribute(AttributeName = "systemName")]
        public string SystemName;

        [XmlAttribute(AttributeName = "displayName")]
        public string DisplayName;

        /// <summary>
        /// PositionX and PositionY are ints, so non-numeric text makes deserialization throw, and
        /// an absent attribute leaves 0.
        /// </summary>
        [XmlAttribute(AttributeName = "positionX")]
        public int PositionX;

        [XmlAttribute(AttributeName = "positionY")]
        public int PositionY;

        [XmlAttribute(AttributeName = "icon")]
        public string Icon;

        [XmlAttribute(AttributeName = "template")]
        public string Template;

        [XmlAttribute(AttributeName = "showLabel")]
        public string ShowLabel;
    }

    /// <summary>
    /// The document root. Each list below is written as a wrapper named after its field, holding
    /// singular item elements, for example &lt;activities&gt;&lt;activity
    /// systemName="..."/&gt;&lt;/activities&gt;.
    /// </summary>
    [XmlRoot("process")]
    public class Process
    {
        [XmlArray]
        [XmlArrayItem("smartObjectSetting", typeof(SmartObjectSetting))]
        public List<SmartObjectSetting> smartObjectSettings;

        [XmlArray]
        [XmlArrayItem("dataField", typeof(DataField))]
        public List<DataField> dataFields;

        [XmlArray]
        [XmlArrayItem("itemReference", typeof(ItemReference))]
        public List<ItemReference> itemReferences;

        [XmlArray]
        [XmlArrayItem("activity", typeof(Activity))]
        public List<Activity> activities;

        [XmlAttribute(AttributeName = "displayName")]
        public string DisplayName;

        [XmlAttribute(AttributeName = "systemName")]
        public string SystemName;

        [XmlAttribute(AttributeName = "template")]
        public string Template;

        [XmlAttribute(AttributeName = "applicationName")]
        public string ApplicationName;
    }

    /// <summary>
    /// An item reference carries only a name and a referenceEvent, both as attribute text.
    /// </summary>
    [XmlRoot(ElementName = "itemReference")]
    public class ItemReference
    {
        [XmlAttribute(AttributeName = "referenceEvent")]
        public string ReferenceEvent;

        [XmlAttribute(AttributeName = "name")]
        public string Name;
    }
}
