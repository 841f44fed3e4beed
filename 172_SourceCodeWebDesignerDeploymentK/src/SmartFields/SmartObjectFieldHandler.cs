/*
 * Converts a configured smart object field model into a design-time SmartObjectFieldPart and back
 * again. Deploy resolves the model's references, fills the part's method, inputs, parameters and
 * return, and records each reference string in the shape view item's QuickReferenceCollection. It
 * then runs the filter factory chosen by the filter type string. Load tries three detectors in a
 * fixed order and returns the first non-null result. LoadDefault rebuilds the model by reading
 * back the same QuickReferenceCollection keys that Deploy wrote, so the key formats in both
 * directions, including EscapeName, must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.Workflow.Design.Filters;
using Design = SourceCode.Workflow.Design;
using ConfiguredSmartFields = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// The static factory table and loader array below hold no instance state; each entry receives
    /// the handler instance to reach its Controller and views.
    /// </summary>
    public sealed class SmartObjectFieldHandler : HandlerBase
    {
        /// <summary>
        /// These three strings are the filter types that Deploy dispatches on, and LoadDefault
        /// writes the first two back into methodFilter.filterType.
        /// </summary>
        private const string FirstItemWhereKey = "workflow_smartFieldComposer_SMO_FirstItemWhere";
        private const string AllItemsAsACollectionKey = "workflow_smartFieldComposer_SMO_AllItemsAsACollection";
        private const string CustomFilterKey = "workflow_smartFieldComposer_SMO_Custom";

        public SmartObjectFieldHandler() { }

        public SmartObjectFieldHandler(Framework.ObjectModel.Core.ComponentController controller) : base(controller) { }

        /// <summary>
        /// ShapesView may be null; Deploy and the loaders use null-conditional access on it, so
        /// view items and quick references are then skipped.
        /// </summary>
        public SmartObjectFieldHandler(Framework.ObjectModel.Core.ComponentController controller, Design.ShapesView shapesView, Design.ProcessView processView)
            : base(controller, shapesView, processView) { }

        /// <summary>
        /// Maps a filter type string to its factory. Deploy indexes this dictionary directly, so a
        /// filter type outside the three keys throws KeyNotFoundException.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Action<SmartObjectFieldHandler, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectFieldMethod, SourceCode.Workflow.Design.SmartObjectFieldPart, SourceCode.Workflow.Design.ShapeViewItem>> _filterFactories = new System.Collections.Generic.Dictionary<string, Action<SmartObjectFieldHandler, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectFieldMethod, SourceCode.Workflow.Design.SmartObjectFieldPart, SourceCode.Workflow.Design.ShapeViewItem>>()
        {
            { FirstItemWhereKey, FirstItemWhere },
            { AllItemsAsACollectionKey, AllItemsAsACollection },
            { CustomFilterKey, CustomFilter }
        };

        /// <summary>
        /// Order matters: Load returns the first non-null result, so the workflow-context match is
        /// tried before the item-reference match, and the plain field rebuild comes last.
        /// </summary>
        private static readonly Func<SmartObjectFieldHandler, SourceCode.Workflow.Design.SmartObjectFieldPart, object>[] _handlers = new Func<SmartObjectFieldHandler, SourceCode.Workflow.Design.SmartObjectFieldPart, object>[]
        {
            LoadWorkflowContext,
            LoadItemReferenceContext,
            LoadDefault
        };

        /// <summary>
        /// The `as` cast turns any other object type into null, which the typed Deploy then rejects
        /// with ArgumentNullException.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            return (T)Deploy(modelObject as ConfiguredSmartFields.SmartObjectField);
        }

        /// <summary>
        /// Builds the part in this order: reference resolution, method name and type, view item and
        /// quick references, inputs, parameters, return, then filter. The method's inputProperties,
        /// parameters and returnProperty are dereferenced without checks, so they must be non-null.
        /// </summary>
        public object Deploy(ConfiguredSmartFields.SmartObjectField configuredModel)
        {
            if (configuredModel == null) throw new ArgumentNullException("configuredModel");
            // The outer reference gives the smart object's names, and the method reference gives
            // the method's systemName and type.
            SmartObjectField outerModel = Helper.ResolveReference<SmartObjectField>(this.Controller, configuredModel.externalReference);
            SmartObjectMethodField refModel = Helper.ResolveReference<SmartObjectMethodField>(this.Controller, configuredModel.methodReference);
            var part = CreateSmartObjectFieldPart(outerModel);
            // Method Name
            part.MethodName = new K2Field(new K2FieldPart[] { new Design.ValueTypePart(refModel.systemName) });
            part.MethodType = new K2Field(new K2FieldPart[] { new Design.ValueTypePart(refModel.type) });
            // Both flags are set true only when the type is exactly "list"; the comparison is
            // case-sensitive, so "List" gives false.
            part.IsListMethod = part.IsList = IsListMethodType(refModel.type);

            // The part is registered under configuredModel.internalId, and the view item returned
            // here is what LoadDefault later finds for this part.
            SourceCode.Workflow.Design.ShapeViewItem viewForSmartField = this.ShapesView?.AddShapeViewItem("SmartObjectPart", part, configuredModel.internalId);
            Design.ShapeSmartObjectSmartField smartField = new Design.ShapeSmartObjectSmartField();
            if (viewForSmartField != null)
            {
                // add non-collection methods to fire the onGetSmartPropertyObject event. Helps with filters.
                if (!String.IsNullOrEmpty(configuredModel.method?.filter?.filterType)) viewForSmartField.ShapeSmartFieldData = smartField;
                // Keys are the member names ("externalReference", "methodReference",
                // "propertyReference"); LoadDefault looks them up with the same nameof
                // expressions.
                viewForSmartField.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString(nameof(configuredModel.externalReference), configuredModel.externalReference));
                viewForSmartField.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString(nameof(configuredModel.methodReference), configuredModel.methodReference));
                viewForSmartField.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString(nameof(configuredModel.propertyReference), configuredModel.propertyReference));
                // This key is built as "method.externalReference" and is matched by the identical
                // interpolation in LoadDefault.
                viewForSmartField.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString($"{nameof(configuredModel.method)}.{nameof(configuredModel.method.externalReference)}", configuredModel.method.externalReference));
            }


            // Each input property is resolved to its definition and added to Inputs keyed by its
            // systemName; its own view item is registered under the property's internalId.
            for (int iii = 0; iii < configuredModel.method.inputProperties.Count; iii++)
            {
                SmartObjectFieldProperty tmp = configuredModel.method.inputProperties[iii];
                SmartObjectPropertyField refProperty = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, tmp.externalReference);
                // The Values initializer adds one K2Field converted from the configured value
                // expression.
                Design.Input input = new Design.Input() { Name = refProperty.systemName, DisplayName = refProperty.displayName, Values = { this.CreateAuthoringModel<K2Field>(tmp.value) }, Type = refProperty.type, IsRequired = refProperty.isRequired };
                part.Properties.Inputs.Add(refProperty.systemName, input);
                this.ShapesView?.AddShapeViewItem("SmartObjectFieldPartInputProperty", input, tmp.internalId);
                // concat-ing strings (instead of NameValueCollection) to prevent collisions and extract values from the actual shape view item, not this one. this one is not saved anywhere
                viewForSmartField?.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString($"{nameof(configuredModel.method.inputProperties)}:{EscapeName(refProperty.systemName)}", tmp.externalReference));
            }
            // Parameters go into the same Inputs collection as properties. They differ only by
            // IsParameter and the "parameters:" key prefix, which LoadDefault uses to tell them
            // apart.
            for (int jjj = 0; jjj < configuredModel.method.parameters.Count; jjj++)
            {
                SmartObjectFieldParameter tmp = configuredModel.method.parameters[jjj];
                SmartObjectPropertyField refParameter = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, tmp.externalReference);
                Design.Input input = new Design.Input() { Name = refParameter.systemName, DisplayName = refParameter.displayName, Values = { this.CreateAuthoringModel<K2Field>(tmp.value) }, Type = refParameter.type, IsRequired = refParameter.isRequired, IsParameter = true };
                part.Properties.Inputs.Add(refParameter.systemName, input);
                this.ShapesView?.AddShapeViewItem("SmartObjectFieldPartParameter", input, tmp.internalId);
                // concat-ing strings (instead of NameValueCollection) to prevent collisions and extract values from the actual shape view item, not this one. this one is not saved anywhere
                viewForSmartField?.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString($"{nameof(configuredModel.method.parameters)}:{EscapeName(refParameter.systemName)}", tmp.externalReference));
            }

            var returnProperty = configuredModel.method.returnProperty;
            // Only a single return property is deployed.
            SmartObjectPropertyField refReturnProperty = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, configuredModel.method.returnProperty.externalReference);
            // The parse ignores case. If the string doesn't parse, refType keeps the enum's
            // default value, and that value's name becomes the return Type.
            Enum.TryParse<PropertyType>(refReturnProperty.type, true, out var refType);
            // IsSelected is set so that loaders picking the selected return, such as
            // LoadWorkflowContext, find this one.
            Design.Return returnNode = new Design.Return() { Name = refReturnProperty.systemName, DisplayName = refReturnProperty.displayName, Value = this.CreateAuthoringModel<K2Field>(returnProperty.value), IsSelected = true, Type = refType.ToString() };
            part.Properties.Returns.Add(refReturnProperty.systemName, returnNode);
            viewForSmartField?.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString(nameof(configuredModel.method.returnProperty), returnProperty.externalReference));

            // filter
            string filterType = configuredModel.method?.filter?.filterType;
            // method.filter takes precedence; methodFilter's type is used only when filter has
            // none.
            if (String.IsNullOrEmpty(filterType)) filterType = configuredModel.method.methodFilter?.filterType;

            if (!String.IsNullOrEmpty(filterType))
            {
                smartField.FilterType = filterType;
                // The MethodFilter must exist before the factory runs, because FirstItemWhere adds
                // its item to part.Filter.Items.
                part.Filter = new Design.Filters.MethodFilter();
                _filterFactories[filterType].Invoke(this, configuredModel.method, part, viewForSmartField);
            }
            // This flag is set only after every step above succeeds; an exception leaves the outer
            // model unmarked.
            outerModel.hasReference = true;
            return part;
        }

        /// <summary>
        /// Escapes ':' and '\' with a preceding backslash so a name can sit after a "prefix:" key
        /// without ambiguity. For example, "a:b\c" becomes "a\:b\\c". Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string EscapeName(string name)
        {
            if (String.IsNullOrEmpty(name)) return name;
            StringBuilder sb = new StringBuilder(name.Length);
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == ':' || name[i] == '\\') sb.Append('\\');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        // create the smart object and the method
        private Design.SmartObjectFieldPart CreateSmartObjectFieldPart(SmartObjectField model)
        {
            // The server comes from the default environment field of the smart object type, not
            // from the model.
            var defaultServer = EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(this.Controller, typeof(Design.EnvironmentSettings.SmartObjectField));
            return CreateSmartObjectFieldPart(model.displayName, model.systemName, defaultServer);
        }

        /// <summary>
        /// Builds an unbound part: names wrapped as single-value K2Fields, the given server, and an
        /// empty SmartObjectGuid.
        /// </summary>
        public Design.SmartObjectFieldPart CreateSmartObjectFieldPart(string displayName, string systemName, K2Field server)
        {
            var part = new Design.SmartObjectFieldPart();
            part.DisplayName = new K2Field(new K2FieldPart[] { new Design.ValueTypePart(displayName) });
            part.Name = new K2Field(new K2FieldPart[] { new Design.ValueTypePart(systemName) });
            part.Server = server;
            part.SmartObjectGuid = Guid.Empty;
            return part;
        }

        // factories
        private static void FirstItemWhere(SmartObjectFieldHandler handler, ConfiguredSmartFields.SmartObjectFieldMethod model, Design.SmartObjectFieldPart fieldPart, Design.ShapeViewItem shapeViewItem)
        {
            // Builds a single equals filter when methodFilter has a type. Otherwise, when only
            // filter has a type, it hands off to CustomFilter. With neither, the part is left
            // unchanged.
            if (model != null && model.methodFilter?.filterType != null)
            {
                var outerModel = model.methodFilter;
                var resolved = Helper.ResolveReference<SmartObjectPropertyField>(handler.Controller, outerModel.leftProperty);
                // ParsePropertyType uses Enum.Parse, so a resolved type string that names no
                // PropertyType throws ArgumentException.
                SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart leftProperty = new SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart() { Name = resolved.systemName, Type = ParsePropertyType(resolved.type) };
                var rightProperty = handler.CreateAuthoringModel<K2Field>(outerModel.rightProperty);
                fieldPart.Filter.Items.Add(new FilterValue()
                {
                    Left = new K2Field(new K2FieldPart[] { leftProperty }),
                    Operation = Design.Filters.FilterOperation.Equals,
                    Right = rightProperty
                });

                // set first item options
                fieldPart.SingleItemOption = Design.SingleItemOption.FirstItemWhere;
                // Marks the list options as explicitly chosen alongside the FirstItemWhere option
                // above.
                fieldPart.IsListOptionsSet = true;

                // set the internal variables
                shapeViewItem?.ShapeSmartFieldData.QuickReferenceCollection.Add(new Design.ShapeItemString($"methodFilter.{nameof(outerModel.leftProperty)}", outerModel.leftProperty));
            }
            else if (model != null && model.filter?.filterType != null)
            {
                CustomFilter(handler, model, fieldPart, shapeViewItem);
            }
        }

        /// <summary>
        /// Always turns the part into an array-typed collection. Ordering settings are stored only
        /// when a view item exists and method.filter has a type, which is the same condition under
        /// which Deploy attached a ShapeSmartObjectSmartField.
        /// </summary>
        private static void AllItemsAsACollection(SmartObjectFieldHandler handler, ConfiguredSmartFields.SmartObjectFieldMethod model, Design.SmartObjectFieldPart fieldPart, Design.ShapeViewItem shapeViewItem)
        {
            fieldPart.IsList = true;
            fieldPart.ListType = SourceCode.Framework.Data.ListType.Array;
            fieldPart.SingleItemOption = Design.SingleItemOption.Collection;

            if (shapeViewItem != null && !String.IsNullOrEmpty(model.filter?.filterType))
            {
                // Under the condition above, Deploy has already set this data to a
                // ShapeSmartObjectSmartField, so the cast succeeds on that path; any other data
                // type throws.
                var smartField = shapeViewItem.ShapeSmartFieldData as Design.ShapeSmartObjectSmartField ?? throw new ArgumentNullException(nameof(shapeViewItem.ShapeSmartFieldData));
                // A missing filter or list options gives false.
                smartField.OrderedBy = model.filter?.configuredListOptions?.orderedBy ?? false;
                // This entry goes on the view item's own QuickReferenceCollection, not on its
                // ShapeSmartFieldData collection.
                shapeViewItem.QuickReferenceCollection.Add(new Design.ShapeItemString("orderedByProperty", model.filter?.configuredListOptions?.orderedByProperty));
            }
        }

        private static bool IsListMethodType(string methodType) => methodType == "list";
        private static PropertyType ParsePropertyType(string type) => (PropertyType)Enum.Parse(typeof(PropertyType), type, true);

        /// <summary>
        /// Delegates custom filters to a separate handler that shares this handler's controller,
        /// shapes view and process view.
        /// </summary>
        private static void CustomFilter(SmartObjectFieldHandler handler, ConfiguredSmartFields.SmartObjectFieldMethod model, Design.SmartObjectFieldPart fieldPart, Design.ShapeViewItem shapeViewItem)
        {
            SmartObjectFieldCustomFilterHandler custom = new SmartObjectFieldCustomFilterHandler(handler.Controller, handler.ShapesView, handler.ProcessView);
            custom.DeployInternal(model, fieldPart, shapeViewItem);
        }

        // load
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            // A non-SmartObjectFieldPart becomes null. The first and last loaders return null for
            // it, while the item-reference loader does not check fieldPart.
            var fieldPart = persistableObject as Design.SmartObjectFieldPart;
            foreach (var handler in _handlers)
            {
                object result = handler(this, fieldPart);
                if (result != null) return result;
            }
            // Null means no detector recognised the part.
            return null;
        }

        // detect objects that would map to a workflowContext field 
        private static object LoadWorkflowContext(SmartObjectFieldHandler handler, SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart)
        {
            // Recognises a user-details read whose FQN input is the UserFQN workflow context
            // field. It maps that read to a workflow context field only when "Email" is the
            // selected return; every failed check returns null, so the next loader runs.
            ConfiguredSmartFields.WorkflowContextField result = null;
            // if not the expected SmartObject
            if (fieldPart == null) return null;
            // The part must carry this exact smart object GUID. Parts built by
            // CreateSmartObjectFieldPart have Guid.Empty and fail this check.
            if (fieldPart.SmartObjectGuid != new Guid("c4b7ee28-59b4-4ce1-9038-eee9e670f727")) return null;

            // if not the method Get_User_Details
            if (fieldPart.MethodName == null || fieldPart.MethodName.Parts.Count == 0 || fieldPart.MethodName.Parts[0].Text != "Get_User_Details") return null;

            // if not a read method
            if (fieldPart.MethodType == null || fieldPart.MethodType.Parts.Count == 0 || fieldPart.MethodType.Parts[0].Text != "read") return null;

            // if not a singular read operation
            if (fieldPart.IsListMethod) return null;

            // if not the user fqn input
            if (!fieldPart.Properties.Inputs.ContainsKey("FQN")) return null;

            // The indexer is reached only after ContainsKey confirmed the key.
            var input = fieldPart.Properties.Inputs["FQN"];
            if (input == null || input.Values.Count == 0) return null;

            var value = input.Values[0];
            if (value.Parts.Count == 0) return null;

            // Only the first part of the first value is inspected; any extra parts are ignored.
            var workflowContext = value.Parts[0] as Design.WorkflowContextFieldPart;
            if (workflowContext == null) return null;

            // if not the user fqn value wc field
            if (workflowContext.WorkflowContextProperty != SourceCode.Workflow.Design.WorkflowContextProperty.UserFQN) return null;

            // get the selected return value
            var returnValue = fieldPart.Properties.Returns.Values.Cast<Design.Return>().Where(x => x.IsSelected).Select(x => x.Name).FirstOrDefault();
            // The selected return name must also be a key in the part's Properties.Properties
            // collection, not just in Returns.
            if (returnValue == null || !fieldPart.Properties.Properties.ContainsKey(returnValue)) return null;
            result = new WorkflowContextField();
            // The title comes from the workflow context part's display text.
            result.title = workflowContext.DisplayText;
            // if email returns
            if (returnValue == "Email")
            {
                result.fieldName = "ProcessOriginatorManagerEmail";
                result.parentName = "Originator's Manager";
                return result;
            }
            // Any selected return other than "Email" gives null, and the created result is
            // discarded.
            return null;
        }

        // detect objects that would map to an item reference field
        private static object LoadItemReferenceContext(SmartObjectFieldHandler handler, SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart)
        {
            // The check uses the handler's mapped view item, not fieldPart, and succeeds only for
            // the ItemReferenceField smart field type.
            Design.ShapeViewItem viewItem = handler.GetMappedViewItem<SourceCode.Workflow.Design.ShapeViewItem>();
            if (viewItem?.ShapeSmartFieldData?.SmartFieldType == Design.SmartFieldTypes.ItemReferenceField)
            {
                // Loading is delegated to ItemReferenceFieldHandler with no process view.
                return new ItemReferenceFieldHandler(handler.Controller, handler.ShapesView, null).Load<ItemReferenceField>(fieldPart);
            }
            return null;
        }

        // basic field detection
        private static object LoadDefault(SmartObjectFieldHandler handler, SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart)
        {
            if (fieldPart == null) return null;
            // The rebuild depends on the view item that Deploy registered for this part; without
            // one, nothing can be rebuilt.
            var smartFieldPart = handler.ShapesView?.ItemData?.GetViewItem<SourceCode.Workflow.Design.ShapeViewItem>(fieldPart);
            if (smartFieldPart == null) return null;

            ConfiguredSmartFields.SmartObjectField model = new ConfiguredSmartFields.SmartObjectField();
            model.internalId = smartFieldPart.InternalId;
            // Starts with empty collections and an empty return property so the Adds and
            // assignments below never hit null.
            model.method = new ConfiguredSmartFields.SmartObjectFieldMethod() { parameters = new VariantListCollection<ConfiguredSmartFields.SmartObjectFieldParameter>(), inputProperties = new VariantListCollection<ConfiguredSmartFields.SmartObjectFieldProperty>(), returnProperty = new ConfiguredSmartFields.SmartObjectFieldProperty() };

            // Each reference that Deploy recorded is copied back; a missing key leaves that member
            // null.
            if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(model.externalReference), out var value)) model.externalReference = value.Value;
            if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(model.methodReference), out value)) model.methodReference = value.Value;
            if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(model.propertyReference), out value)) model.propertyReference = value.Value;
            if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue($"{nameof(model.method)}.{nameof(model.method.externalReference)}", out value)) model.method.externalReference = value.Value;

            foreach (SourceCode.Workflow.Design.Input input in fieldPart.Properties.Inputs.Values)
            {
                // The inputProperties key is tried before the parameters key. An input matching
                // neither key is dropped from the model.
                if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue($"{nameof(model.method.inputProperties)}:{EscapeName(input.Name)}", out value) || smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue($"{nameof(model.method.parameters)}:{EscapeName(input.Name)}", out value))
                {
                    // Only the first value is converted back to an Expression; an input with no
                    // values gets a null value.
                    var tmpModelInput = input.Values.Count != 0 ? handler.CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(input.Values[0], handler.ShapesView, null) : null;
                    var viewItem = handler.ShapesView?.ItemData.GetViewItem(input);
                    // IsParameter, not which key matched, decides the target list.
                    if (input.IsParameter)
                    {
                        ConfiguredSmartFields.SmartObjectFieldParameter parameter = new ConfiguredSmartFields.SmartObjectFieldParameter() { externalReference = value.Value, value = tmpModelInput };
                        if (viewItem != null) parameter.internalId = viewItem.InternalId;
                        model.method.parameters.Add(parameter);
                    }
                    else
                    {
                        ConfiguredSmartFields.SmartObjectFieldProperty prop = new ConfiguredSmartFields.SmartObjectFieldProperty { externalReference = value.Value, value = tmpModelInput };
                        if (viewItem != null) prop.internalId = viewItem.InternalId;
                        model.method.inputProperties.Add(prop);
                    }
                }
            }

            if (smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(model.method.returnProperty), out value)) model.method.returnProperty.externalReference = value.Value;

            // These resets ensure that a stale lookup result or filter type cannot leak into the
            // filter checks below.
            value = null;
            string filterType = string.Empty;

            // attempt temporary storage first - this handler is exiting before the workflow is saved; the shape is not yet stored
            smartFieldPart.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue($"methodfilter.{nameof(ConfiguredSmartFields.SmartObjectFieldFilter.leftProperty)}", out value);
            // FilterType is available only when the data is a ShapeSmartObjectSmartField, which
            // Deploy attaches only when method.filter has a type.
            if (smartFieldPart.ShapeSmartFieldData is Design.ShapeSmartObjectSmartField temp)
            {
                filterType = temp.FilterType;
            }
            // A filter type with no stored leftProperty reference is treated as a custom filter
            // and rebuilt by the custom handler.
            if (!String.IsNullOrEmpty(filterType) && value?.Value == null)
            {
                // CUSTOM
                SmartObjectFieldCustomFilterHandler custom = new SmartObjectFieldCustomFilterHandler(handler.Controller, handler.ShapesView, handler.ProcessView);
                custom.LoadInternal(fieldPart, model, smartFieldPart);
            }
            // simple first item where implementation
            else if (fieldPart.Filter?.Items?.Count > 0 && value?.Value != null)
            {
                // first item where filter
                var filterValue = (SourceCode.Workflow.Design.Filters.FilterValue)fieldPart.Filter.Items[0];
                // This cast throws if the filter's left side is not a smart object property part.
                SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart leftProperty = (SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart)filterValue.Left.Parts[0];
                // The right side is converted back to an Expression, mirroring the
                // CreateAuthoringModel call in FirstItemWhere.
                var rightProperty = handler.CreateModelObject<Expression>(filterValue.Right, handler.ShapesView, null);

                // The key FirstItemWhereKey routes a later Deploy back to FirstItemWhere. "equal"
                // corresponds to the Equals operation it builds.
                model.method.methodFilter = new ConfiguredSmartFields.SmartObjectFieldFilter()
                {
                    filterType = FirstItemWhereKey,
                    leftProperty = value.Value,
                    logicalOperator = "equal",
                    rightProperty = rightProperty
                };
            }
            else if (fieldPart.IsList)
            {
                // all items is a collection with no filter
                ConfiguredSmartFields.SmartObjectFieldFilter filter = new ConfiguredSmartFields.SmartObjectFieldFilter();
                // A list part with no custom or first-item filter is read back as the all-items
                // collection filter.
                filter.filterType = AllItemsAsACollectionKey;
                // The left property is filled only when a reference was stored; the right side is
                // then an empty Expression.
                if (value?.Value != null)
                {
                    filter.leftProperty = value.Value;
                    filter.logicalOperator = "equal";
                    filter.rightProperty = new Expression();
                }

                model.method.methodFilter = filter;
            }
            // A non-list part without a filter returns the model with methodFilter left unset.
            return model;
        }
    }
}
