/*
 * Holds a workflow event's wizard settings: a set of named fields, a set of grid fields, and two
 * JSON strings for the wizard definition and its item references. OnLoad and OnSave persist these
 * values, and Clone copies them with each field cloned. At build time,
 * PrepareConfigurationForBuild rewrites the extender's configuration. It blanks the existing
 * entries and copies the fields across, renaming grid keys through ResolveToken. Bracketed key
 * segments are matched against external reference definitions gathered from the process's
 * SmartObject dependencies. A small persistable wrapper around a plain field dictionary is
 * declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Newtonsoft.Json;
using System.Globalization;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SmartWizardEventItem = SourceCode.Workflow.SmartWizards.Runtime.Resolver.SmartWizardEventItem;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards {
    /// <summary>
    /// Jaltetec wizard event item.
    /// </summary>
    public class JalteTecWizardEventItem : EventItem {
        /// <summary>
        /// Passed through unchanged into the build configuration; saved only when non-empty.
        /// </summary>
        private string smartWizardDefinitionJson;
        private string itemReferencesConfigurationJson;

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        public PersistableObjectDictionary<K2Field> Fields {
            get; set;
        }

        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        /// <value>
        /// The grid.
        /// </value>
        public PersistableObjectDictionary<K2Field> Grid {
            get; set;
        }

        /// <summary>
        /// Gets or sets the smart wizard definition json.
        /// </summary>
        public string SmartWizardDefinitionJson {
            get {
                return smartWizardDefinitionJson;
            }

            set {
                smartWizardDefinitionJson = value;
            }
        }

        /// <summary>
        /// Gets or sets the item references configuration json.
        /// </summary>
        public string ItemReferencesConfigurationJson {
            get {
                return itemReferencesConfigurationJson;
            }

            set {
                itemReferencesConfigurationJson = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalteTecWizardEventItem"/> class.
        /// </summary>
        public JalteTecWizardEventItem() {
            // Both dictionaries are given this item as owner, and the extender targets the runtime
            // wizard event type.
            Extender = new AssemblyExtender(typeof(SmartWizardEventItem));
            Fields = new PersistableObjectDictionary<K2Field>(this);
            Grid = new PersistableObjectDictionary<K2Field>(this);
        }

        /// <summary>
        /// Prepares the configuration for build.
        /// </summary>
        protected override void PrepareConfigurationForBuild() {
            base.PrepareConfigurationForBuild();

            if (Extender != null) {
                // Gathered first because the same definitions are used both to resolve grid keys
                // and for the serialized entry written at the end.
                var externalReferenceDefinitionList = this.GetExternalRefernceJsonFromProcessDependencies();
                var keysList = new List<string>();
                // Keys are copied to a separate list so the configuration is not modified while it
                // is being enumerated.
                foreach (KeyValuePair<string, K2Field> entry in Extender.Configuration) {
                    keysList.Add(entry.Key);
                }

                foreach (string key in keysList) {
                    // Entries are set to null rather than removed, so every existing key stays
                    // present but empty.
                    Extender.Configuration[key] = null;
                }

                // The base preparation runs again on the blanked configuration, before this item's
                // own values are written over it.
                base.PrepareConfigurationForBuild();

                if (Fields != null) {
                    foreach (string key in Fields.Keys) {
                        Extender.Configuration[key] = Fields[key];
                    }
                }

                if (Grid != null) {
                    var componentController = new ComponentController();
                    // Resolution uses both the process-level external definitions and the item
                    // references parsed from this item's JSON.
                    var list = new JalteTecWizardEventItem.ExternalDefinitionsList(externalReferenceDefinitionList, JsonConvert.DeserializeObject<VariantListCollection<ItemReference>>(this.ItemReferencesConfigurationJson ?? string.Empty));
                    foreach (string key in Grid.Keys) {
                        if (!string.IsNullOrEmpty(key)) {
                            // Only the first and last underscore segments are kept: key "A_B_[X]"
                            // resolves "[X]" and becomes "A_" plus the resolved name, dropping
                            // "B". A key with no underscore, such as "Name", becomes "Name_Name".
                            var token = this.ResolveToken(key.Split("_".ToCharArray()).Last(), componentController, list, this.Extender);
                            token = key.Split("_".ToCharArray()).First() + "_" + token;
                            // Spaces in the final key, including any from the resolved name,
                            // become underscores.
                            Extender.Configuration[token.Replace(" ", "_")] = Grid[key];
                        }
                    }
                }

                // These three entries are written last, so they overwrite any field or grid entry
                // with the same key.
                Extender.Configuration["SmartWizardDefinitionJson"] = new K2Field(new ValueTypePart(this.SmartWizardDefinitionJson));
                Extender.Configuration["ItemReferencesConfigurationJson"] = new K2Field(new ValueTypePart(this.ItemReferencesConfigurationJson));
                Extender.Configuration["ExternalReferenceDefinitionJson"] = new K2Field(new ValueTypePart(JsonConvert.SerializeObject(externalReferenceDefinitionList)));
            }
        }

        /// <summary>
        /// Tokens without a bracketed part are returned unchanged. A bracketed token is looked up
        /// as a SmartObject property field and replaced by its system name. If the lookup fails, an
        /// InvalidOperationException is thrown, naming the activity and event when the extender's
        /// container and its parent have the expected types; otherwise those names are empty.
        /// </summary>
        internal string ResolveToken(string token, ComponentController componentController, ExternalDefinitionsList externalDefinitionList, Extender extender) {
            var tokenReplacedWithReferenceSystemName = token;
            if (this.IsExternalDefinitionToken(tokenReplacedWithReferenceSystemName)) {
                var externalReferenceDefinition = componentController.ResolveReferenceWithObject<SmartObjectPropertyField>(tokenReplacedWithReferenceSystemName, externalDefinitionList);

                if (externalReferenceDefinition != null) {
                    tokenReplacedWithReferenceSystemName = externalReferenceDefinition.systemName;
                }
                else {
                    var eventName = string.Empty;
                    var activityName = string.Empty;
                    var extenderContainer = extender.Container as JalteTecWizardEventItem;

                    if (extenderContainer != null) {
                        eventName = extenderContainer.Event.Name;
                        var eventExtenderCntainer = extenderContainer.Parent as JalteTecWizardEvent;
                        if (eventExtenderCntainer != null) {
                            activityName = eventExtenderCntainer.Activity.Name;
                        }
                    }

                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.ex_JalteTecWizardEventItem_ResolveToken_Reference_Not_Found, activityName, eventName, token));
                }
            }

            return tokenReplacedWithReferenceSystemName;
        }

        /// <summary>
        /// Null or empty tokens are never treated as references.
        /// </summary>
        internal bool IsExternalDefinitionToken(string token) {
            if (string.IsNullOrEmpty(token)) {
                return false;
            }

            // Matches any string holding a '[' followed later by ']': "Field[1]" and "[]" match,
            // while "Field" and "Field]" do not.
            var regex = new Regex(".*?(\\[.*?\\])", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return regex.Match(token).Success;
        }

        /// <summary>
        /// Only the first ShapesView among the process views is used. If there is none, the
        /// returned collection is empty. Only dependencies whose property is a SmartObject field
        /// part contribute definitions.
        /// </summary>
        internal VariantListCollection<ExternalReferenceDefinition> GetExternalRefernceJsonFromProcessDependencies() {
            var allExternalReferenceDefinition = new VariantListCollection<ExternalReferenceDefinition>();

            // The service provider is disposed once collection finishes; the returned collection
            // does not depend on it.
            using (var serviceProvider = new DeploymentServiceProvider()) {
                var componentController = new ComponentController(serviceProvider);
                var processView = (from WorkflowView x in this.Process.Views
                                   where x is ShapesView
                                   select x).FirstOrDefault();
                if (processView != null) {
                    var externalReferenceDefinition = new ExternalReferenceDefinitionHandler(componentController, processView as ShapesView, null);
                    foreach (ProcessDependency dependency in this.Process.Dependencies) {
                        if (dependency.Property is SmartObjectFieldPart) {
                            externalReferenceDefinition.AddExternalReferenceDefinitionToResult((SmartObjectFieldPart)dependency.Property, allExternalReferenceDefinition);
                        }
                    }
                }
            }

            return allExternalReferenceDefinition;
        }

        /// <summary>
        /// OnLoad event handler.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> component that contains the data to be deserialized.</param>
        protected override void OnLoad(ISerializationInfo content) {
            // Missing properties leave current values in place, and the dictionaries are filled in
            // their existing instances rather than replaced.
            base.OnLoad(content);

            if (Fields != null && content.HasProperty("Fields"))
                content.GetListProperty("Fields", Fields);

            if (Grid != null && content.HasProperty("Grid"))
                content.GetListProperty("Grid", Grid);

            if (content.HasProperty("SmartWizardDefinitionJson")) {
                this.SmartWizardDefinitionJson = content.GetPropertyAsString("SmartWizardDefinitionJson");
            }
            if (content.HasProperty("ItemReferencesConfigurationJson")) {
                this.ItemReferencesConfigurationJson = content.GetPropertyAsString("ItemReferencesConfigurationJson");
            }
        }

        /// <summary>
        /// OnSave event handler.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> component into which the <see cref="IPersistable"/> instance should store its data.</param>
        protected override void OnSave(ISerializationInfo content) {
            base.OnSave(content);

            // Empty dictionaries and empty strings are not written, so a later load keeps the
            // defaults for them.
            if (Fields != null && Fields.Count > 0)
                content.SetListProperty("Fields", Fields);

            if (Grid != null && Grid.Count > 0)
                content.SetListProperty("Grid", Grid);
            if (!string.IsNullOrEmpty(this.SmartWizardDefinitionJson)) {
                content.SetProperty("SmartWizardDefinitionJson", this.SmartWizardDefinitionJson);
            }
            if (!string.IsNullOrEmpty(this.ItemReferencesConfigurationJson)) {
                content.SetProperty("ItemReferencesConfigurationJson", this.ItemReferencesConfigurationJson);
            }
        }

        /// <summary>
        /// This method is called when the object should dispose its managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // Guards against disposing the two dictionaries twice.
            if (IsDisposed)
                return;

            Fields?.Dispose();
            Grid?.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <typeparam name="T">The type of the property value that will be returned.</typeparam>
        /// <returns>The cloned object.</returns>
        public override T Clone<T>() {
            // The base clone supplies the new instance; the JSON strings are then copied and each
            // field is cloned, so the copy shares no field objects with this item.
            var eventDefinition = base.Clone<JalteTecWizardEventItem>();
            eventDefinition.SmartWizardDefinitionJson = this.SmartWizardDefinitionJson;
            eventDefinition.ItemReferencesConfigurationJson = this.ItemReferencesConfigurationJson;

            foreach (PersistableObjectDictionaryEntry entry in Fields)
                eventDefinition.Fields.Add(entry.Key, ((K2Field)entry.Value).Clone<K2Field>());

            foreach (PersistableObjectDictionaryEntry entry in Grid)
                eventDefinition.Grid.Add(entry.Key, ((K2Field)entry.Value).Clone<K2Field>());

            // Returns null if T is not compatible with this type.
            return eventDefinition as T;
        }

        /// <summary>
        /// Bundles the external reference definitions with the item references so both can be
        /// passed to ComponentController as one lookup source. The member names keep their
        /// lowercase form as declared.
        /// </summary>
        public class ExternalDefinitionsList {
            [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "external", Justification = "This is a Typescript generated class")]
            public VariantListCollection<ExternalReferenceDefinition> externalReferenceDefinitions {
                get;
            }
            [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "item", Justification = "This is a Typescript generated class")]
            public VariantListCollection<ItemReference> itemReferences {
                get;
            }

            /// <summary>
            /// Starts with two empty collections.
            /// </summary>
            public ExternalDefinitionsList() : this(new VariantListCollection<ExternalReferenceDefinition>(), new VariantListCollection<ItemReference>()) {
            }

            public ExternalDefinitionsList(VariantListCollection<ExternalReferenceDefinition> externalReferenceDefinitions, VariantListCollection<ItemReference> itemReferences) {
                this.externalReferenceDefinitions = externalReferenceDefinitions;
                this.itemReferences = itemReferences;
            }
        }
    }

    public class PersistableDictionary : PersistableObject {
        /// <summary>
        /// Holds fields by key in a plain dictionary exposed as a property.
        /// </summary>
        public Dictionary<string, K2Field> ControlDictionary {
            get;
            set;
        }

        // Held as a property, not in a list.
        protected override System.Collections.IEnumerable ContainedList {
            get { return null; }
        }
    }
}
