/*
 * Turns a designer event subscription into the JSON string the runtime consumes. Get checks the
 * required subscription fields, copies them into a RuntimeSubscription and builds its Mapping with
 * Transform. Transform in turn calls CreateFromData to map process data fields to paths in the
 * incoming event data. The ComponentController given to the constructor is used only to resolve
 * data field references to their titles.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using DataField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField;

namespace SourceCode.Designer.Client.EventPlatform.Translation
{
    public class DesignerClientTransformer
    {
        private ComponentController _controller;
        /// <summary>
        /// A data field reference equal to this constant is mapped under the fixed key Folio
        /// instead of being resolved through the controller.
        /// </summary>
        private const string _folioFlag = "09dfaa24-ac04-4827-8082-646bc8918f80";

        public DesignerClientTransformer(ComponentController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Returns the serialized RuntimeSubscription. The first of the six checked strings that is
        /// null or empty, or a null mapping, raises ArgumentException. Version, displayName and
        /// description are copied without checks.
        /// </summary>
        public string Get(Subscription subscription)
        {
            // simple validation
            if (string.IsNullOrEmpty(subscription.eventObjectIdentifier))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "eventObjectIdentifier"));
            }

            if (string.IsNullOrEmpty(subscription.eventIdentifier))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "eventIdentifier"));
            }

            if (string.IsNullOrEmpty(subscription.identifier))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "identifier"));
            }

            if (string.IsNullOrEmpty(subscription.creatorSystem))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "creatorSystem"));
            }

            if (string.IsNullOrEmpty(subscription.creatorObjectIdentifier))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "creatorObjectIdentifier"));
            }

            if (string.IsNullOrEmpty(subscription.type))
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "type"));
            }

            if (subscription.mapping == null)
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrroInvalidProperty, "mapping"));
            }

            RuntimeSubscription runtime = new RuntimeSubscription();
            runtime.Version = subscription.version;
            runtime.Identifier = subscription.identifier;
            runtime.EventObjectIdentifier = subscription.eventObjectIdentifier;
            runtime.EventIdentifier = subscription.eventIdentifier;
            runtime.CreatorSystem = subscription.creatorSystem;
            runtime.CreatorObjectIdentifier = subscription.creatorObjectIdentifier;
            runtime.DisplayName = subscription.displayName;
            runtime.Description = subscription.description;
            runtime.Type = subscription.type;
            // The state is stored in its integer form.
            runtime.State = (int)subscription.state;
            runtime.Mapping = Transform(subscription.mapping);

            // Uses default serializer settings, so the keys are the PascalCase property names of
            // RuntimeSubscription.
            var result = JsonConvert.SerializeObject(runtime);
            
            return result;
        }
        
        /// <summary>
        /// Produces {"version": …, "data": {"processFullName": …}, "dataFields": {…}}, where
        /// version and processFullName both come from mapping.data, the latter from its id.
        /// </summary>
        private JObject Transform(Mapping mapping)
        {
            JObject mappingToReturn = new JObject();

            mappingToReturn.Add("version", mapping.data.version);

            JObject dataSection = new JObject();

            dataSection.Add("processFullName", mapping.data.id);

            mappingToReturn.Add("data", dataSection);

            JObject dataFieldsSection = new JObject();

            mappingToReturn.Add("dataFields", CreateFromData(mapping.data));

            return mappingToReturn;
        }

        /// <summary>
        /// Builds one property per usable field mapping, keyed by the target data field title or
        /// Folio, with a value that points at the source path.
        /// </summary>
        private JObject CreateFromData(Data data)
        {
            JObject toReturn = new JObject();
            
            // builds mapping
            foreach(SetDataFieldMapping setDataFieldMapping in data.fields)
            {
                // Null entries in the field list are skipped.
                if(setDataFieldMapping == null)
                {
                    continue;
                }
                
                // adds mapping item if only one item within collection
                if (setDataFieldMapping.value?.smartFields.Count == 1 && setDataFieldMapping.value.smartFields[0] is TextField field)
                {
                    // Only mappings whose value holds exactly one smart field of type TextField
                    // reach this point, and any other mapping is dropped silently. For example,
                    // the text orderNumber yields {"$field": "/data/orderNumber"}.
                    JObject mapping = new JObject();
                    mapping.Add("$field", $"/data/{field.text}");

                    if (setDataFieldMapping.dataFieldReference == _folioFlag)
                    {
                        toReturn.Add("Folio", mapping);
                    }
                    else
                    {
                        var fieldInfo = _controller.ResolveReference<DataField>(setDataFieldMapping.dataFieldReference);
                        // JObject.Add throws if two mappings resolve to the same title, or if two
                        // entries use the folio reference.
                        toReturn.Add(fieldInfo.title, mapping);
                    }
                }
            }

            return toReturn;
        }
    }

    // This is what the runtime looks for, it should be deserialized and re-serialized on the bridge
    public class RuntimeSubscription
    {
        public RuntimeSubscription() { }

        public string Version { get; set; }

        public string Identifier { get; set; }

        public string EventObjectIdentifier { get; set; }

        public string EventIdentifier { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public int State { get; set; }

        public string CreatorSystem { get; set; }

        public string CreatorObjectIdentifier { get; set; }

        /// <summary>
        /// Holds the JObject from Transform, so it serializes as a nested object rather than as a
        /// string.
        /// </summary>
        public JObject Mapping { get; set; }
    }
}
