using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using System.Xml.XPath;
using System;
using System.Xml;

namespace SourceCode.Forms.Runtime.Server.Model
{
    /// <summary>
    /// A List of EventModel objects
    /// </summary>
    internal class EventCollectionModel : List<EventModel>
    {
        #region Constructors

        internal EventCollectionModel()
        {
        }

        #endregion Methods

        #region Public Methods

        /// <summary>
        /// Loads the events from a set of XML Nodes
        /// </summary>
        /// <param name="nodeIterator">The XML Nodes of the events</param>
        /// <exception cref="ArgumentNullException">'nodeIterator' is a null reference</exception>
        internal void FromXml(XPathNodeIterator nodeIterator)
        {
            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            // The collection is cleared first, so loading again replaces the events instead of
            // adding to them.
            Clear();

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    EventModel iEventModel = new EventModel();
                    iEventModel.FromXml(nodeIterator.Current);
                    this.Add(iEventModel);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores information about what an Action handler should do to run
    /// </summary>
    internal class ActionModel
    {
        #region Fields

        private Guid _guid;
        private Guid _instanceGuid;
        private Guid _eventGuid;
        private SourceCode.Forms.Client.Eventing.ActionType _actionType;
        private NameValueCollection _properties;
        private List<MappingModel> _parameters;
        private List<MappingModel> _results;
        private List<HandlerModel> _handlers;

        #endregion Fields

        internal ActionModel()
        {
        }

        #region Public Properties

        /// <summary>
        /// Gets the Action ID on the server
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Gets the Instance ID of the Action object on the server
        /// </summary>
        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }
            set
            {
                _instanceGuid = value;
            }
        }

        /// <summary>
        /// Gets the event ID of which the action belongs to on the server
        /// </summary>
        public Guid EventGuid
        {
            get
            {
                return _eventGuid;
            }
            set
            {
                _eventGuid = value;
            }
        }

        /// <summary>
        /// Gets the action type of the Action object e.g. GetDataAction, RaiseEventAction etc.
        /// </summary>
        public SourceCode.Forms.Client.Eventing.ActionType ActionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                _actionType = value;
            }
        }

        /// <summary>
        /// Gets a collection of properies for the Action object, these depend on the specific action type
        /// </summary>
        public NameValueCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new NameValueCollection();
                }

                return _properties;
            }
        }

        /// <summary>
        /// Gets a collection of mappings of calculated values to be assigned to the parameters of the Action object
        /// </summary>
        public List<MappingModel> Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new List<MappingModel>();
                }

                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// Gets a collection of mappings for the results to be assigned into controls or context of the controller
        /// </summary>
        public List<MappingModel> Results
        {
            get
            {
                if (_results == null)
                {
                    _results = new List<MappingModel>();
                }

                return _results;
            }
            set
            {
                _results = value;
            }
        }

        /// <summary>
        /// Gets a collection of handlers that deal when an error has ocurred during the execution of the  current Action object
        /// </summary>
        public List<HandlerModel> Handlers
        {
            get
            {
                if (_handlers == null)
                {
                    _handlers = new List<HandlerModel>();
                }
                return _handlers;
            }
            set
            {
                _handlers = value;
            }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Reads the child collections first, then the attributes. Well-known attributes go to
        /// typed fields, and all others go into Properties.
        /// </summary>
        public void FromXml(XPathNavigator currentNode)
        {
            // Parameters and results share one mapping format: the Source and Target data live on
            // each Parameter or Result node.
            _parameters = MappingModel.FromCollectionXml(currentNode.Select("Parameters/Parameter"));

            _results = MappingModel.FromCollectionXml(currentNode.Select("Results/Result"));

            _handlers = HandlerModel.FromCollectionXml(currentNode.Select("Handlers/Handler"));

            if (_properties == null)
            {
                _properties = new NameValueCollection();
            }
            else
            {
                // Clearing makes a reload replace the properties. Add would otherwise append
                // values to the existing names.
                _properties.Clear();
            }

            // Load the attribute values
            XPathNavigator tempNode = currentNode.Clone();
            // With no attributes, the navigator stays on the element, so the element's name and
            // text reach SetProperty.
            tempNode.MoveToFirstAttribute();
            SetProperty(tempNode.Name, tempNode.Value);

            while (tempNode.MoveToNextAttribute())
            {
                SetProperty(tempNode.Name, tempNode.Value);
            }

            // Load the Filter
            XPathNavigator filterNav = currentNode.SelectSingleNode("Filter");
            if (filterNav != null)
            {
                // Filter and Order are kept as raw inner XML strings, for the action to interpret
                // later.
                SetProperty("Filter", filterNav.InnerXml);
            }

            // Load the Order
            XPathNavigator orderNav = currentNode.SelectSingleNode("Order");
            if (orderNav != null)
            {
                SetProperty("Order", orderNav.InnerXml);
            }
        }

        public static List<ActionModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<ActionModel> result = new List<ActionModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    ActionModel iActionModel = new ActionModel();
                    iActionModel.FromXml(nodeIterator.Current);
                    result.Add(iActionModel);
                }
            }
            
            return result;
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// ID, Type, InstanceID and EventID are routed into typed fields and never appear in
        /// Properties. Every other name is appended to Properties.
        /// </summary>
        internal void SetProperty(string name, string value)
        {
            switch(name)
            {
                case "ID":
                {
                    Guid.TryParse(value, out _guid);
                    return;
                }
                case "Type":
                {
                    // Parsing is case-sensitive, and an unknown type leaves ActionType at its
                    // default value of 0.
                    Enum.TryParse<SourceCode.Forms.Client.Eventing.ActionType>(value, out _actionType);
                    return;
                }
                case "InstanceID":
                {
                    Guid.TryParse(value, out _instanceGuid);
                    return;
                }
                case "EventID":
                {
                    Guid.TryParse(value, out _eventGuid);
                    return;
                }
                default:
                {
                    // Add Items to Collection
                    if (_properties == null)
                    {
                        _properties = new NameValueCollection();
                    }
                    _properties.Add(name, value);
                    return;
                }
            }
        }
        #endregion Methods
    }

    /// <summary>
    /// Stores the Form's events and how they should be handled
    /// </summary>
    internal class EventModel
    {
        #region Fields

        private Guid _guid;
        private Guid _definitionGuid;
        private SourceCode.Forms.Client.Eventing.EventType _eventType;
        private Guid _sourceGuid;
        private SourceCode.Forms.Client.Eventing.EventSourceType _sourceType;
        private Guid _instanceGuid;
        /// <summary>
        /// Defaults to true, so events with no IsEnabled attribute, or an unparsable one, are
        /// treated as enabled.
        /// </summary>
        private bool _isEnabled = true;
        private string _name;
        private List<HandlerModel> _handlers;

        #endregion Fields

        #region Internal Constructors
        internal EventModel()
        {
        }

        #endregion Internal Constructors

        #region Public Properties

        /// <summary>
        /// The ID of the event on the server
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        /// <summary>
        /// Gets the definition ID of the event on the server
        /// </summary>
        public Guid DefinitionGuid
        {
            get
            {
                return _definitionGuid;
            }
            set
            {
                _definitionGuid = value;
            }
        }

        /// <summary>
        /// Gets the event type e.g. OnInitialize, OnClick etc.
        /// </summary>
        public SourceCode.Forms.Client.Eventing.EventType EventType
        {
            get
            {
                return _eventType;
            }
        }

        /// <summary>
        /// Gets the ID of the source e.g. controller guid or control ID
        /// </summary>
        public Guid SourceGuid
        {
            get
            {
                return _sourceGuid;
            }
            set
            {
                _sourceGuid = value;
            }
        }

        /// <summary>
        /// Gets the location of the event
        /// </summary>
        public SourceCode.Forms.Client.Eventing.EventSourceType SourceType
        {
            get
            {
                return _sourceType;
            }
            set
            {
                _sourceType = value;
            }
        }

        /// <summary>
        /// Gets the value of the Instance ID of the event on the server
        /// </summary>
        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if this event on the server should be run
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        /// <summary>
        /// Gets the name of the event
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the collection of handlers that should run when the event on the server is triggered
        /// </summary>
        public List<HandlerModel> Handlers
        {
            get
            {
                if (_handlers == null)
                {
                    _handlers = new List<HandlerModel>();
                }
                return _handlers;
            }
            set
            {
                _handlers = value;
            }
        }
        #endregion Public Properties

        #region Private Methods

        internal void FromXml(System.Xml.XPath.XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            Guid.TryParse(currentNode.GetAttribute("ID", string.Empty), out _guid);
            Guid.TryParse(currentNode.GetAttribute("DefinitionID", string.Empty), out _definitionGuid);
            Enum.TryParse<SourceCode.Forms.Client.Eventing.EventType>(currentNode.GetAttribute("Type", string.Empty), out _eventType);
            Guid.TryParse(currentNode.GetAttribute("SourceID", string.Empty), out _sourceGuid);
            Enum.TryParse<SourceCode.Forms.Client.Eventing.EventSourceType>(currentNode.GetAttribute("SourceType", string.Empty), out _sourceType);
            Guid.TryParse(currentNode.GetAttribute("InstanceID", string.Empty), out _instanceGuid);
            bool isEnabled;
            // Only a valid boolean overrides the default. bool.TryParse accepts "true" or "false"
            // in any case.
            if (bool.TryParse(currentNode.GetAttribute("IsEnabled", string.Empty), out isEnabled))
            {
                _isEnabled = isEnabled;
            }
            _name = currentNode.GetAttribute("Name", string.Empty);
            _handlers = HandlerModel.FromCollectionXml(currentNode.Select("Handlers/Handler"));
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Stores a collection of Actions to be run for an Event
    /// </summary>
    internal class HandlerModel
    {
        #region Fields

        private PropertyCollection _properties;
        private List<ActionModel> _actions;
        private List<ConditionModel> _conditions;
        private HandlerType _handlerType;

        #endregion Fields

        internal HandlerModel()
        {
        }

        #region Public Properties

        /// <summary>
        /// Gets the handler type of the Handler
        /// </summary>
        public HandlerType Type
        {
            get
            {
                return _handlerType;
            }
            set
            {
                _handlerType = value;
            }
        }

        /// <summary>
        /// Gets a collection of Properties for the handler, these are dependent on the handler type
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new PropertyCollection();
                }
                return _properties;
            }
        }

        /// <summary>
        /// Gets a collection of Actions that should be performed when this handler is run by an event
        /// </summary>
        public List<ActionModel> Actions
        {
            get
            {
                if (_actions == null)
                {
                    _actions = new List<ActionModel>();
                }
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        /// <summary>
        /// Gets a collection of Conditions that confirms if this handler should be run based on the value of currrent controls or the controller
        /// </summary>
        public List<ConditionModel> Conditions
        {
            get
            {
                if (_conditions == null)
                {
                    _conditions = new List<ConditionModel>();
                }
                return _conditions;
            }
            set
            {
                _conditions = value;
            }
        }

        #endregion Public Properties

        #region Private Methods

        internal void FromXml(System.Xml.XPath.XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            // This parse is case-insensitive, unlike the other enum parses in these models.
            Enum.TryParse<HandlerType>(currentNode.GetAttribute("Type", string.Empty), true, out _handlerType);

            _actions = ActionModel.FromCollectionXml(currentNode.Select("Actions/Action"));

            // Conditions are read from Conditions/Condition wrapper nodes, so each one is loaded
            // with moveToChild true.
            _conditions = ConditionModel.FromCollectionXml(currentNode.Select("Conditions/Condition"));
        }

        public static List<HandlerModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<HandlerModel> result = new List<HandlerModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    HandlerModel iHandlerModel = new HandlerModel();
                    iHandlerModel.FromXml(nodeIterator.Current);
                    result.Add(iHandlerModel);
                }
            }
            
            return result;
        }

        #endregion Methods
    }

    /// <summary>
    /// Stores information about the mapping of how a value on the server should be applied to the target
    /// </summary>
    internal class MappingModel
    {
        #region Fields

        private List<SourceModel> _sources;
        private TargetModel _target;

        #endregion Fields

        #region Constructors

        internal MappingModel()
        {
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets a collection sources of information to be combined into an expression which will assign the value to the target
        /// </summary>
        public List<SourceModel> Sources
        {
            get
            {
                if (_sources == null)
                {
                    _sources = new List<SourceModel>();
                }
                return _sources;
            }
        }

        /// <summary>
        /// Gets the destination or target for the mapping to be applied to
        /// </summary>
        public TargetModel Target
        {
            get
            {
                if (_target == null)
                {
                    _target = new TargetModel();
                }
                return _target;
            }
            set
            {
                _target = value;
            }
        }
        #endregion Public Properties

        #region Private Methods

        internal void FromXml(System.Xml.XPath.XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            // Sources are loaded before the target. Both read from the same mapping node.
            LoadSources(currentNode);

            if (_target == null)
            {
                _target = new TargetModel();
            }
            // Target attributes such as TargetID are read directly from the mapping node, not from
            // a child element.
            _target.FromXml(currentNode);
        }

        public static List<MappingModel> FromCollectionXml(System.Xml.XPath.XPathNodeIterator nodeIterator)
        {
            List<MappingModel> result = new List<MappingModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            while (nodeIterator.MoveNext())
            {
                MappingModel iMappingModel = new MappingModel();
                iMappingModel.FromXml(nodeIterator.Current);
                result.Add(iMappingModel);
            }

            return result;
        }

        /// <summary>
        /// Supports two layouts: a SourceValue/Source list, or a single source held as attributes
        /// on the mapping node itself.
        /// </summary>
        internal void LoadSources(System.Xml.XPath.XPathNavigator currentNode)
        {
            System.Xml.XPath.XPathNavigator tempNode = currentNode.Clone();
            System.Xml.XPath.XPathNodeIterator sourcesNode = tempNode.Select(@"SourceValue/Source");

            _sources = SourceModel.FromCollectionXml(sourcesNode);

            // When there are no Source children, the mapping node becomes the only source. Its
            // SourceValue is then the node's full text content.
            if (_sources.Count == 0)
            {
                SourceModel sourceModel = new SourceModel();
                sourceModel.FromXml(tempNode);
                _sources.Add(sourceModel);
            }
        }
        #endregion Methods
    }
}
