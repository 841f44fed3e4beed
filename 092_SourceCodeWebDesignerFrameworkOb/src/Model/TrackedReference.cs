/*
 * Builds a component that stores a path to a tracked object definition and two string lists of
 * target definitions, either empty or from a JSON object. Each constructor leaves both lists
 * non-null and copies componentId from the class's Component attribute when one is present. The
 * parent is kept in memory but left out of JSON.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
    /// <summary>
    /// The number given here is read back by reflection in both constructors to set componentId.
    /// </summary>
    [Component(70000)]
    public class TrackedReference : ValidatedComponent
    {
        /// <summary>
        /// The definition of the object from which to pull the Properties
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "tracked")]
        public string trackedObjectDefinitionPath { get; set; }

        /// <summary>
        /// The list of definitions representing the targets that the properties should updated on
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "references")]
        public List<string> references { get; set; }

        /// <summary>
        /// The list of definitions representing the targets that the Parent Reference Info should updated on
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public List<string> parentReferences { get; set; }

        /// <summary>
        /// JsonIgnore keeps this back-reference out of serialized output.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        [JsonIgnore]
        public Object parent { get; set; }

        public TrackedReference() : base()
        {
            InitializeComponent();
        }

        public TrackedReference(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // The parent is stored here as well as being passed to the base constructor.
            this.parent = parent;

            if (jsonObject != null)
            {
                // When the key is missing, GetDefaultValue is used; string is not a value type, so
                // the path becomes null.
                this.trackedObjectDefinitionPath = (jsonObject.Value<string>("trackedObjectDefinitionPath") != null) ? jsonObject.Value<string>("trackedObjectDefinitionPath") : (string)GetDefaultValue("trackedObjectDefinitionPath");
                // A missing "references" key gives an empty list rather than null; the same holds
                // for "parentReferences" below.
                if (jsonObject.Value<JArray>("references") != null)
                {
                    this.references = jsonObject.Value<JArray>("references").ToObject<List<string>>();
                }
                else
                {
                    this.references = new List<string>();
                }
                if (jsonObject.Value<JArray>("parentReferences") != null)
                {
                    this.parentReferences = jsonObject.Value<JArray>("parentReferences").ToObject<List<string>>();
                }
                else
                {
                    this.parentReferences = new List<string>();
                }

                // Same attribute lookup as InitializeComponent, repeated because this branch does
                // not call it.
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // A null JSON object is handled like the parameterless constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.references = new List<string>();
            this.parentReferences = new List<string>();
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Returns a new default instance for value types (0 for an int) and null otherwise;
        /// propName must name a public property.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            System.Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }
    }
}
