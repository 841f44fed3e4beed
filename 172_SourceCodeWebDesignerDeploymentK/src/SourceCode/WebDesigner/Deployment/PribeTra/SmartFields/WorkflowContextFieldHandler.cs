/*
 * Converts workflow context fields between the designer model (WorkflowContextField) and
 * deployable workflow field parts, and back again on load. Deploy picks a part by field name:
 * action lists and comments are handled here, and any other name goes in turn to the
 * miscellaneous, SmartObject and inline function handlers, then to the WorkflowContextProperty
 * enum. Load tries the same three handlers in the same order before reading a
 * WorkflowContextFieldPart itself. It then fills the title and parent name from a catalog of
 * context items, which is fetched once per controller session and kept in the session variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using Resource = SourceCode.WebDesigner.Deployment.K2Process.Resources;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class WorkflowContextFieldHandler : HandlerBase
    {
        const string worklistItemSerialNumber = "WorklistItemSerialNumber";

        const string wfContextSessionIdentifier = "WFContext_SessionData";

        public WorkflowContextFieldHandler()
        {
        }

        public WorkflowContextFieldHandler(ComponentController controller) : base(controller)
        {
        }

        public WorkflowContextFieldHandler(ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {
        }

        /// <summary>
        /// The cast uses "as", so an object that is not a WorkflowContextField reaches the overload
        /// below as null and is rejected there with ArgumentNullException.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            return (T)Deploy(Controller, modelObject as WorkflowContextField);
        }

        public object Deploy(ComponentController controller, WorkflowContextField modelWorkflowContextField)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelWorkflowContextField == null)
            {
                throw new ArgumentNullException(nameof(modelWorkflowContextField));
            }

            if (string.IsNullOrEmpty(modelWorkflowContextField.fieldName))
            {
                throw new ArgumentNullException(nameof(modelWorkflowContextField.fieldName));
            }

            K2FieldPart k2FieldPart = null;
            // The name is upper-cased before matching, so "processComments" and "PROCESSCOMMENTS"
            // pick the same case.
            switch (modelWorkflowContextField.fieldName.ToUpperInvariant())
            {
                // Worklist Actions.
                case "WORKLISTCONFIGUREDACTIONS":
                {
                    k2FieldPart = BuildDecoratorPart(WorkflowContextProperty.AvailableActions);
                    break;
                }
                // Worklist standard actions.
                case "WORKLISTSTANDARDACTIONS":
                {
                    k2FieldPart = BuildDecoratorPart(WorkflowContextProperty.StandardActions);
                    break;
                }
                // Workflow Comments.
                case "PROCESSCOMMENTS":
                {
                    // Handle Comments [Because of Conditional Expression]
                    k2FieldPart = BuildWorkflowComments(modelWorkflowContextField);
                    break;
                }
                // Each handler below returns null for names it does not claim, so the first
                // non-null part wins. The last step either returns a part or throws, so an unknown
                // name ends in an exception rather than a null result.
                default:
                {
                    // Is it Envisage Variable/Property?
                    k2FieldPart = new WorkflowContextMiscellaneousFieldHandler(Controller, ShapesView, null).Deploy<K2FieldPart>(modelWorkflowContextField);

                    if (k2FieldPart == null)
                    {
                        // Check for SmartObject Field.
                        k2FieldPart = new WorkflowContextSmartObjectFieldHandler(Controller, ShapesView, null).Deploy<K2FieldPart>(modelWorkflowContextField);
                    }

                    if (k2FieldPart == null)
                    {
                        // Check for Inline Function Field.
                        k2FieldPart = new WorkflowContextInlineFunctionFieldHandler(Controller, ShapesView, null).Deploy<K2FieldPart>(modelWorkflowContextField);
                    }

                    // Ok its not SmartObject, Inline Function, Misc(Context Menu Actions), so lets see its Context Fields.
                    if (k2FieldPart == null)
                    {
                        k2FieldPart = BuildWorkflowContextFieldPart(modelWorkflowContextField);
                    }
                    break;
                }
            }

            // Check if it is not null, then update DisplayText.
            if (k2FieldPart != null)
            {
                // Only plain context field parts take the model title as display text; decorator,
                // value-type and other parts keep their own text.
                if (k2FieldPart is WorkflowContextFieldPart workflowContextFieldPart)
                {
                    workflowContextFieldPart.DisplayText = modelWorkflowContextField.title;
                }

                // Registers the deployed part against the model's internal id in the shapes view.
                ShapesView.AddShapeViewItem("WorkflowContextFieldPart", k2FieldPart, modelWorkflowContextField.internalId);
            }

            // Return the K2 Field Part.
            return k2FieldPart;
        }

        K2FieldPart BuildOriginator()
        {
            return new WorkflowContextFieldPart(WorkflowContextProperty.ProcessOriginator);
        }

        /// <summary>
        /// Builds the part for a name that is not handled specially: the name must parse, ignoring
        /// case, as a WorkflowContextProperty. For example "processfolio" gives ProcessFolio. A
        /// numeric string also parses, because Enum.TryParse accepts underlying values.
        /// </summary>
        internal K2FieldPart BuildWorkflowContextFieldPart(WorkflowContextField modelItem)
        {
            if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }

            if (Enum.TryParse<WorkflowContextProperty>(modelItem.fieldName, true, out WorkflowContextProperty property))
            {
                // If it requires virtualization, use a virtualized part instead of a context field.
                if (RequiresVirtualization(modelItem))
                {
                    return PrepareVirtualizedPart(property, modelItem);
                }

                // The model's return type is converted to a .NET type so the part carries the
                // value type of the field.
                var workflowContextFieldPart = new WorkflowContextFieldPart(property)
                {
                    ValueType = ConfiguredSmartFieldTypesConverter.ToDotNetType(modelItem.returnType)
                };
                return workflowContextFieldPart;
            }

            throw new Exception(string.Format(Resource.ex_InvalidWorkflowContextProperty, "Invalid WorkflowContextProperty"));
        }

        /// <summary>
        /// True only when the field's parent is an Expression that asks for virtualization; a
        /// missing parent or a parent of any other type gives false.
        /// </summary>
        internal bool RequiresVirtualization(WorkflowContextField modelItem)
        {
            return ((modelItem?.parent as Expression)?.requiresVirtualization ?? false);
        }

        /// <summary>
        /// The five recipient properties become ValueTypePart placeholders with braced text such as
        /// "{Recipient Email}", tagged with a smart field type so load can recognise them. Any
        /// other property falls back to a plain context field part, which on this path gets no
        /// ValueType.
        /// </summary>
        internal K2FieldPart PrepareVirtualizedPart(WorkflowContextProperty property, WorkflowContextField modelItem)
        {
            K2FieldPart part;

            switch (property)
            {
                case WorkflowContextProperty.RecipientEmail:
                    part = new ValueTypePart("{Recipient Email}");
                    AddVirtualizedPartViewData(part, modelItem, SmartFieldTypes.RecipientEmailAddress);
                    break;
                case WorkflowContextProperty.RecipientName:
                    part = new ValueTypePart("{Recipient Name}");
                    AddVirtualizedPartViewData(part, modelItem, SmartFieldTypes.RecipientName);
                    break;
                case WorkflowContextProperty.RecipientDisplayName:
                    part = new ValueTypePart("{Recipient DisplayName}");
                    AddVirtualizedPartViewData(part, modelItem, SmartFieldTypes.RecipientDisplayName);
                    break;
                case WorkflowContextProperty.RecipientFqn:
                    part = new ValueTypePart("{Recipient Fqn}");
                    AddVirtualizedPartViewData(part, modelItem, SmartFieldTypes.RecipientFullyQualifiedName);
                    break;
                case WorkflowContextProperty.RecipientManagedUsers:
                    part = new ValueTypePart("{Recipient ManagedUsers}");
                    AddVirtualizedPartViewData(part, modelItem, SmartFieldTypes.RecipientManagedUsers);
                    break;
                default:
                    part = new WorkflowContextFieldPart(property);
                    break;
            }

            return part;
        }

        /// <summary>
        /// The recorded smart field type is what
        /// WorkflowContextMiscellaneousFieldHandler.LoadFromSmartFieldType reads to turn the
        /// placeholder back into a field name. For example RecipientEmailAddress becomes
        /// "RecipientEmail".
        /// </summary>
        internal void AddVirtualizedPartViewData(K2FieldPart part, WorkflowContextField modelItem, SmartFieldTypes smartFieldType)
        {
            var shapeViewItem = ShapesView.AddShapeViewItem(modelItem.title, part, modelItem.internalId);
            shapeViewItem.ShapeSmartFieldData.SmartFieldType = smartFieldType;
        }

        /// <summary>
        /// Wraps the property part in a left-indented decorator with a bullet, used for the two
        /// worklist action lists.
        /// </summary>
        public DecoratorPart BuildDecoratorPart(WorkflowContextProperty workflowContextProperty)
        {
            var workflowPart = new WorkflowContextFieldPart(workflowContextProperty);
            return new DecoratorPart(workflowPart, DecoratorPartOptions.LeftIndent, DecoratorPartFormatOptions.None) { DecoratorBullet = "•" };
        }

        /// <summary>
        /// Comments are keyed by WfProps set to the raw field name instead of an enum property. The
        /// format depends on the parent expression: rich text keeps formatting, while plain text,
        /// or no Expression parent at all, gives PlainText.
        /// </summary>
        DecoratorPart BuildWorkflowComments(WorkflowContextField modelItem)
        {
            var expression = modelItem.parent as Expression;

            var workflowContextFieldPart = new WorkflowContextFieldPart
            {
                WfProps = modelItem.fieldName,
                ValueType = ConfiguredSmartFieldTypesConverter.ToDotNetType(modelItem.returnType)
            };

            var decoratorPart = new DecoratorPart(workflowContextFieldPart);

            decoratorPart.DecoratorPartOption = DecoratorPartOptions.None;

            decoratorPart.DecoratorPartFormatOption = expression != null && expression.richText
                ? DecoratorPartFormatOptions.None
                : DecoratorPartFormatOptions.PlainText;

            return decoratorPart;
        }

        /// <summary>
        /// Loading tries the handlers in the order Deploy uses, so a part is claimed by the same
        /// handler that built it.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            // Some factories might load Context menu actions as Context Fields, so hit that handler first.
            WorkflowContextField modelWorkflowContextField = null;
            modelWorkflowContextField = new WorkflowContextMiscellaneousFieldHandler(Controller, ShapesView, null).Load<WorkflowContextField>(persistableObject);

            if (modelWorkflowContextField == null)
            {
                // SmartObject Field.
                modelWorkflowContextField = new WorkflowContextSmartObjectFieldHandler(Controller, ShapesView, null).Load<WorkflowContextField>(persistableObject);

                if (modelWorkflowContextField == null)
                {
                    // Inline Function Field
                    modelWorkflowContextField = new WorkflowContextInlineFunctionFieldHandler(Controller, ShapesView, null).Load<WorkflowContextField>(persistableObject);

                    if (modelWorkflowContextField == null)
                    {
                        modelWorkflowContextField = LoadWorkflowContextFieldParts(persistableObject);
                    }
                }
            }

            // The display text stored on the part is copied first; the catalog lookup that follows
            // replaces it when a catalog item matches the field name.
            if (modelWorkflowContextField != null && persistableObject is WorkflowContextFieldPart workflowContextFieldPart)
            {
                modelWorkflowContextField.title = workflowContextFieldPart.DisplayText;
            }

            if (modelWorkflowContextField != null)
            {
                UpdateContextFieldMetaDataFromProvider(modelWorkflowContextField);
            }

            // The internal id is copied from the mapped view item when one exists, so a later
            // Deploy registers the part under the same id.
            if (modelWorkflowContextField != null && MappedViewItem != null)
            {
                modelWorkflowContextField.internalId = MappedViewItem.InternalId;
            }

            return modelWorkflowContextField;
        }

        /// <summary>
        /// "serialno" has no catalog entry of its own and is looked up as WorklistItemSerialNumber.
        /// For example a SerialNoFieldPart loads as "SerialNo", which lower-cases to "serialno" and
        /// takes the title of the WorklistItemSerialNumber item. Every other field is looked up by
        /// its own name.
        /// </summary>
        internal void UpdateContextFieldMetaDataFromProvider(WorkflowContextField modelWorkflowContextField)
        {
            var itemCollection = GetWorklistItemContextCache();

            string smartFieldName = modelWorkflowContextField.fieldName.ToLowerInvariant();

            if (smartFieldName == "serialno")
            {
                SetPropertiesForMiscWorkflowContextField(modelWorkflowContextField, itemCollection, worklistItemSerialNumber);
            }
            else
            {
                SetPropertiesForWorkflowContextField(modelWorkflowContextField, itemCollection);
            }
        }

        /// <summary>
        /// The first call in a session asks the workflow context provider for the "smartForms" list
        /// with an empty JSON array as argument. It deserializes the reply, skipping null and
        /// default values, flattens the items of every group into one collection and stores it
        /// under the session key. Later calls return that stored collection and do not go back to
        /// the provider.
        /// </summary>
        VariantListCollection<WorkflowContextItem> GetWorklistItemContextCache()
        {
            string items = "smartForms";

            if (!Controller.SessionVariables.TryGetValue(wfContextSessionIdentifier, out object retrievedItems))
            {
                // Cached catalog not found, need to retrieve themfrom the service provider
                IWorkflowContextProvider wfContextProvider = (IWorkflowContextProvider)Controller.ServiceProvider.GetService(typeof(IWorkflowContextProvider));

                var rawData = wfContextProvider.GetList(items, "[]");
                var result = JsonConvert.DeserializeObject<ItemProviderResult<WorkflowContextItem>>(rawData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });

                VariantListCollection<WorkflowContextItem> aggregateItems = new VariantListCollection<WorkflowContextItem>();

                foreach (var group in result.update.items)
                {
                    aggregateItems.AddRange(group.items);
                }

                Controller.SessionVariable<object>(wfContextSessionIdentifier, aggregateItems);

                // Return the context fields, as we all ready have all the entries in cache, there is no point in going back to server.
                return aggregateItems;
            }
            // retrieved from the cache
            return (VariantListCollection<WorkflowContextItem>)retrievedItems;
        }

        /// <summary>
        /// The first item whose name matches, ignoring case, supplies the title and parent name. If
        /// nothing matches, the field is left unchanged.
        /// </summary>
        internal void SetPropertiesForMiscWorkflowContextField(WorkflowContextField modelWorkflowContextField, VariantListCollection<WorkflowContextItem> itemCollection, string name)
        {
            foreach (var item in itemCollection)
            {
                if (item.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    modelWorkflowContextField.title = item.title;
                    modelWorkflowContextField.parentName = item.parentName;
                    break;
                }
            }
        }

        /// <summary>
        /// Same first-match rule as above, keyed on the field's own name.
        /// </summary>
        internal void SetPropertiesForWorkflowContextField(WorkflowContextField modelWorkflowContextField, VariantListCollection<WorkflowContextItem> itemCollection)
        {
            foreach (var item in itemCollection)
            {
                if (item.name.Equals(modelWorkflowContextField.fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    modelWorkflowContextField.title = item.title;
                    modelWorkflowContextField.parentName = item.parentName;
                    break;
                }
            }
        }

        /// <summary>
        /// A decorator is unwrapped to its child, and the child is read as a
        /// WorkflowContextFieldPart. If the child is of another type, the recursive call receives
        /// null and throws ArgumentNullException. A context field part gives a field named after
        /// its enum property, and any other part type gives null.
        /// </summary>
        internal WorkflowContextField LoadWorkflowContextFieldParts(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            if (persistableObject is DecoratorPart decoratorPart)
            {
                return LoadWorkflowContextFieldParts(decoratorPart.DecoratorChildPart as WorkflowContextFieldPart);
            }

            if (persistableObject is WorkflowContextFieldPart workflowContextFieldPart)
            {
                var modelWorkflowContextField = new WorkflowContextField()
                {
                    fieldName = workflowContextFieldPart.WorkflowContextProperty.ToString()
                };

                return modelWorkflowContextField;
            }

            return null;
        }
    }
}
