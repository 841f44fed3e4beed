/*
 * Reads a pair of internal ids, from and to, out of a JSON object, on top of what the Artefact
 * base constructor does with that object. The constructor stores the given parent and both ids. An
 * id missing from the JSON falls back to its property type's default, found by reflection. With no
 * JSON object, only an empty initializer runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.ComponentModel;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using Newtonsoft.Json.Converters;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class ArtefactLink<IConfigurationType, IUIType> : Artefact<IConfigurationType, IUIType>
        where IConfigurationType : class, new()
        where IUIType : class, new()
    {
        #region Properties

        /// <summary>
        /// Hides the base parent and is left out of JSON serialization, so the parent object is
        /// never written back out.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public int fromInternalId { get; set; }

        public int toInternalId { get; set; }

        #endregion

        /// <summary>
        /// basic contructor called by the framework
        /// </summary>
        public ArtefactLink() { InitializeComponent(); }

        /// <summary>
        /// basic contructor called by the framework
        /// </summary>
        public ArtefactLink(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing field yields 0 through GetDefaultValue, because int is a value type; a
                // present field is cast to int.
                fromInternalId = (int)((((dynamic)jsonObject).fromInternalId == null) ? GetDefaultValue(nameof(fromInternalId)) : ((dynamic)jsonObject).fromInternalId);
                toInternalId = (int)((((dynamic)jsonObject).toInternalId == null) ? GetDefaultValue(nameof(toInternalId)) : ((dynamic)jsonObject).toInternalId);
            }
            else { InitializeComponent(); }
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            var prop = GetType().GetProperty(propName);
            var type = prop.PropertyType;
            if (type.IsValueType) { return Activator.CreateInstance(type); }
            return null;
        }
    }
}
