/*
 * Holds one event subscription record as a validated component, built either empty or from a JSON
 * object. The JSON constructor reads each scalar property, falling back to a type default when the
 * key is absent. It resolves the nested mapping through the controller, reusing a known instance
 * or creating one parented to this subscription. Both construction paths stamp componentId from
 * the class's Component attribute.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform {
    [Component(90001)]
    public class Subscription : ValidatedComponent {
        #region Contructors

        /// <summary>
        /// Excluded from JSON output by JSON.NET, so only the data properties below are serialized.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Subscription() {
            InitializeComponent();
        }

        /// <summary>
        /// Construct from a JObject via JSON.NET
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <param name="parent"></param>
        /// <param name="controller"></param>
        public Subscription(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
            var _this = this;

            _this.parent = parent;

            // A null jsonObject gives the same state as the parameterless constructor: a fresh
            // empty Mapping.
            if (jsonObject != null) {
                    dynamic json = jsonObject;
                    // Dynamic member access yields null for a missing key, so each absent property
                    // takes GetDefaultValue for its declared type.
                    version = json.version != null ? json.version : GetDefaultValue("version");
                    identifier = json.identifier != null ? json.identifier : GetDefaultValue("identifier");
                    state = json.state != null ? json.state : GetDefaultValue("state");
                    creatorSystem = json.creatorSystem != null ? json.creatorSystem : GetDefaultValue("creatorSystem");
                    creatorObjectIdentifier = json.creatorObjectIdentifier != null ? json.creatorObjectIdentifier : GetDefaultValue("creatorObjectIdentifier");
                    eventObjectIdentifier = json.eventObjectIdentifier != null ? json.eventObjectIdentifier : GetDefaultValue("eventObjectIdentifier");
                    eventIdentifier = json.eventIdentifier != null ? json.eventIdentifier : GetDefaultValue("eventIdentifier");
                    displayName = json.displayName != null ? json.displayName : GetDefaultValue("displayName");
                    description = json.description != null ? json.description : GetDefaultValue("description");
                    type = json.type != null ? json.type : GetDefaultValue("type");
                    // If the controller reports a positive id for this mapping JSON, the existing
                    // object is fetched instead of building a duplicate; an id of zero or less
                    // builds a new Mapping whose parent is this subscription.
                    int mappingId = controller.GetComponentId(json.mapping, typeof(Mapping));
                    mapping = mappingId > 0 ? controller.GetObject<Mapping>(_this, json.mapping, mappingId) : new Mapping(controller, _this, json.mapping);
            }
            else {
                InitializeComponent();
	    }

	    // Runs after both branches, so componentId is set whether or not JSON was supplied.
	    var attr = GetType().GetCustomAttribute<ComponentAttribute>(); //Get the [Component(int)] attribute
	    if (attr != null) _this.componentId = attr.ComponentId; //and set the componentId field
        }

        /// <summary>
        /// Init component properties
        /// </summary>
        private void InitializeComponent() {
            var _this = this;
            mapping = new Mapping();

	    var attr = GetType().GetCustomAttribute<ComponentAttribute>(); //Get the [Component(int)] attribute
	    if (attr != null) _this.componentId = attr.ComponentId; //and set the componentId field
        }

        /// <summary>
        /// For a value-type property such as state, this returns its zero value; for string
        /// properties it returns null. propName must match a public property name exactly.
        /// </summary>
        private object GetDefaultValue(string propName) {
            var type = GetType().GetProperty(propName).PropertyType;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        #endregion


        #region Properties

        
        public string version { get; set; }
        
        public string identifier { get; set; }
        
        public State state { get; set; }
        
        public string creatorSystem { get; set; }
        
        public string creatorObjectIdentifier { get; set; }
        
        public string eventObjectIdentifier { get; set; }
        
        public string eventIdentifier { get; set; }
        
        public string displayName { get; set; }
        
        public string description { get; set; }
        
        public string type { get; set; }
        
        /// <summary>
        /// Both constructors assign this, either from JSON or as an empty Mapping.
        /// </summary>
        public Mapping mapping { get; set; }
        #endregion
    }
}
