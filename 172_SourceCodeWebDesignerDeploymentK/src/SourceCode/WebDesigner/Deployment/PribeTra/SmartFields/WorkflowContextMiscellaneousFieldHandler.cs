/*
 * Handles the workflow context fields that do not map straight to a WorkflowContextProperty: the
 * view flow URL, the serial number part, and the "[SN]" and placeholder serial number value parts.
 * On load it also turns tagged ValueTypePart placeholders back into recipient field names. Deploy
 * returns default for any other name, which lets WorkflowContextFieldHandler move on to its next
 * handler. Load tries serial number parts, then view flow URL parts, then the smart field type
 * recorded in the shape view, and returns null when none applies.
 */
using System;
using SourceCode.Framework;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class WorkflowContextMiscellaneousFieldHandler : HandlerBase
    {
        const string SerialNumberParameterPlaceholderFieldName = "SerialNumberParameterPlaceholder";
        const string SerialNumberTitle = "Serial Number";
        /// <summary>
        /// Used as a switch label against an upper-cased name; "[SN]" has no letters that change
        /// case, so "[sn]" also matches.
        /// </summary>
        const string SNFieldName = "[SN]";
        const string SerialNoFieldName = "SerialNo";
        const string ViewFlowUrlFieldName = "ViewFlowUrl";

        public WorkflowContextMiscellaneousFieldHandler()
        {
        }

        public WorkflowContextMiscellaneousFieldHandler(Framework.ObjectModel.Core.ComponentController controller) : base(controller)
        {
        }

        public WorkflowContextMiscellaneousFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {
        }

        /// <summary>
        /// The model object must be a WorkflowContextField with a field name. The name is
        /// upper-cased before the switch, so the matching ignores case. The double cast through
        /// object is needed because a K2FieldPart cannot be cast straight to the generic T. For a
        /// reference type T, unmatched names return null.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            var modelItem = modelObject as WorkflowContextField;
            switch (modelItem.fieldName.ToUpperInvariant())
            {
                case "VIEWFLOWURL":
                    {
                        return (T)(object)AddWorkspaceUrlFieldToViewFlowUrlField();
                    }
                case "SERIALNO":
                    {
                        return (T)(object)BuildWorkflowContextSerialNumberPart(modelItem);
                    }
                case SNFieldName:
                    {
                        return (T)(object)BuildWorkflowSerialNumberValueTypePart(modelItem);
                    }
                case "SERIALNUMBERPARAMETERPLACEHOLDER":
                    {
                        return (T)(object)BuildWorkflowSerialNumberValueTypePart(modelItem, true);
                    }
                default:
                    break;
            }

            return default;
        }

        /// <summary>
        /// The part's text is the upper-cased field name, for example "[SN]" or
        /// "SERIALNUMBERPARAMETERPLACEHOLDER". The recorded smart field type lets
        /// LoadFromSmartFieldType restore the name: SerialNumber gives "[SN]" and the placeholder
        /// type gives "SerialNumberParameterPlaceholder".
        /// </summary>
        K2FieldPart BuildWorkflowSerialNumberValueTypePart(WorkflowContextField modelWorkflowContextField, bool isPlaceholder = false)
        {
            var valueTypePart = new ValueTypePart(modelWorkflowContextField.fieldName.ToUpperInvariant());
            var shapeViewItem = ShapesView.AddShapeViewItem(nameof(ValueTypePart), valueTypePart, modelWorkflowContextField.internalId);
            shapeViewItem.ShapeSmartFieldData.SmartFieldType = isPlaceholder ? SmartFieldTypes.SerialNumberParameterPlaceholder : SmartFieldTypes.SerialNumber;
            return valueTypePart;
        }

        /// <summary>
        /// The model item is not read; every serial number field deploys to the same part.
        /// </summary>
        K2FieldPart BuildWorkflowContextSerialNumberPart(WorkflowContextField modelItem)
        {
            return new SerialNoFieldPart();
        }

        /// <summary>
        /// Combines the default workspace URL environment field with a ProcessFolio context part
        /// into one view flow URL part.
        /// </summary>
        K2FieldPart AddWorkspaceUrlFieldToViewFlowUrlField()
        {
            var dummyPart = new WorkflowContextFieldPart(WorkflowContextProperty.ProcessFolio);
            return new ViewFlowUrlFieldPart(EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(Controller, typeof(WorkspaceUrlField)), dummyPart);
        }

        /// <summary>
        /// The order of the checks matters only in that each loader claims a different part type
        /// and returns null for the rest.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            WorkflowContextField modelWorkflowContextField = null;

            modelWorkflowContextField = LoadSerialNumberFieldPart(persistableObject);

            if (modelWorkflowContextField == null)
            {
                modelWorkflowContextField = LoadViewFlowUrlFieldPart(persistableObject);

                if (modelWorkflowContextField == null)
                {
                    modelWorkflowContextField = LoadFromSmartFieldType(persistableObject);
                }
            }

            return modelWorkflowContextField;
        }

        /// <summary>
        /// Only a ValueTypePart whose mapped shape view item carries smart field data can be
        /// claimed. Serial number types get both a field name and the "Serial Number" title, while
        /// recipient types get only a field name. When loading goes through
        /// WorkflowContextFieldHandler.Load, the title is then looked up in the catalog by that
        /// name.
        /// </summary>
        internal WorkflowContextField LoadFromSmartFieldType(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            if (persistableObject is ValueTypePart valueTypePart)
            {
                var itemToModify = GetMappedShapedViewItem(persistableObject) as ShapeViewItem;

                if (itemToModify?.ShapeSmartFieldData != null)
                {
                    var modelWorkflowContextField = new WorkflowContextField();
                    // Step and task fields give a field with no field name, which the text field
                    // handler completes; any other smart field type is not claimed and gives null.
                    switch (itemToModify.ShapeSmartFieldData.SmartFieldType)
                    {
                        case SmartFieldTypes.SerialNumber:
                            {
                                modelWorkflowContextField.fieldName = SNFieldName;
                                modelWorkflowContextField.title = SerialNumberTitle;
                                break;
                            }
                        case SmartFieldTypes.SerialNumberParameterPlaceholder:
                            {
                                modelWorkflowContextField.fieldName = SerialNumberParameterPlaceholderFieldName;
                                modelWorkflowContextField.title = SerialNumberTitle;
                                break;
                            }
                        case SmartFieldTypes.RecipientDisplayName:
                            {
                                modelWorkflowContextField.fieldName = WorkflowContextProperty.RecipientDisplayName.ToString();
                                break;
                            }
                        case SmartFieldTypes.RecipientEmailAddress:
                            {
                                modelWorkflowContextField.fieldName = WorkflowContextProperty.RecipientEmail.ToString();
                                break;
                            }
                        case SmartFieldTypes.RecipientFullyQualifiedName:
                            {
                                modelWorkflowContextField.fieldName = WorkflowContextProperty.RecipientFqn.ToString();
                                break;
                            }
                        case SmartFieldTypes.RecipientManagedUsers:
                            {
                                modelWorkflowContextField.fieldName = WorkflowContextProperty.RecipientManagedUsers.ToString();
                                break;
                            }
                        case SmartFieldTypes.RecipientName:
                            {
                                modelWorkflowContextField.fieldName = WorkflowContextProperty.RecipientName.ToString();
                                break;
                            }
                        case SmartFieldTypes.WFContextParent:
                        case SmartFieldTypes.WFContextTask:
                            break;
                        default:
                            {
                                return null;
                            }
                    }
                    return modelWorkflowContextField;
                }
            }

            return null;
        }

        /// <summary>
        /// The name "ViewFlowUrl" upper-cases to the "VIEWFLOWURL" case in Deploy, so a loaded
        /// field deploys back to a view flow URL part.
        /// </summary>
        internal WorkflowContextField LoadViewFlowUrlFieldPart(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            WorkflowContextField modelWorkflowContextField = null;

            if (persistableObject is ViewFlowUrlFieldPart viewFlowUrlFieldPart)
            {
                modelWorkflowContextField = new WorkflowContextField();
                modelWorkflowContextField.fieldName = ViewFlowUrlFieldName;
            }

            return modelWorkflowContextField;
        }

        /// <summary>
        /// "SerialNo" deploys back to a SerialNoFieldPart through the "SERIALNO" case. The "Serial
        /// Number" title set here is replaced when the catalog item WorklistItemSerialNumber is
        /// found during WorkflowContextFieldHandler.Load.
        /// </summary>
        internal WorkflowContextField LoadSerialNumberFieldPart(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            if (persistableObject is SerialNoFieldPart serialNoFieldPart)
            {
                var modelWorkflowContextField = new WorkflowContextField()
                {
                    fieldName = SerialNoFieldName,
                    title = SerialNumberTitle
                };

                return modelWorkflowContextField;
            }

            return null;
        }
    }
}
