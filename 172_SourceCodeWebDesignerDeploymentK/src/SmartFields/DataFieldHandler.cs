/*
 * Converts a configured data-field smart field into a DataFieldPart for the authoring model, and
 * converts such a part back. Deploy resolves the field's reference to a process data field and
 * builds the part from that field's scope, title and type. When a shapes view is present, Deploy
 * also records the reference under the key "dataFieldReference" on a new view item. Load reads
 * that same key back from the mapped view item, so the reference survives a round trip only when
 * both sides use a shapes view.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class DataFieldHandler : HandlerBase
    {
        #region Constructors

        public DataFieldHandler() : base()
        {
        }

        public DataFieldHandler(ComponentController controller)
            : base(controller)
        {
        }

        public DataFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }
        #endregion

        #region IModelDeployable Implementation

        /// <summary>
        /// The as cast turns an object of any other type into null, which the overload then rejects
        /// with ArgumentNullException rather than an invalid-cast error.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            return (T)Deploy(Controller, modelObject as global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField);
        }

        #endregion

        #region Extended Methods

        public object Deploy(ComponentController controller, global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField modelItem)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            else if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }

            // A reference that resolves to nothing stops deployment with the
            // DataFieldReferenceError resource message.
            var dataField = Helper.ResolveReference<global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField>(Controller, modelItem.dataFieldReference);
            if (dataField == null)
            {
                throw new Exception(Resources.DataFieldReferenceError);
            }

            // The process field's type name is first mapped through Helper.ReturnAuthoringType,
            // and the result must match a DataTypes member name or Enum.Parse throws.
            var type = (DataTypes)Enum.Parse(typeof(DataTypes), Helper.ReturnAuthoringType(dataField.type.ToString()));

            var dataFieldPart = new DataFieldPart(GetScope(dataField.scope), dataField.title, type)
            {
                ValueType = GetValueType(dataField),
            };

            if (ShapesView != null)
            {
                // The view item is keyed by the model's internalId, and the reference stored on it
                // is what Load later reads to rebuild dataFieldReference.
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("DataFieldPart", dataFieldPart, modelItem.internalId);
                if (shapeViewItem != null)
                {
                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("dataFieldReference", modelItem.dataFieldReference));
                }
            }

            return dataFieldPart;
        }

        /// <summary>
        /// Only the destination scope maps to "Destination"; every other DataFieldScope value
        /// becomes "Process".
        /// </summary>
        internal string GetScope(DataFieldScope dataFieldScope)
        {
            if (dataFieldScope == DataFieldScope.destination)
            {
                return "Destination";
            }

            return "Process";
        }

        /// <summary>
        /// Uses the DataFields namespace handler of the same class name to work out the .NET type
        /// of the data field's value; only the out type is kept.
        /// </summary>
        private Type GetValueType(global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField modelDataField)
        {
            var dataFieldHandler = new global::SourceCode.WebDesigner.Deployment.K2Process.DataFields.DataFieldHandler(Controller, ShapesView, null);

            Type type = null;
            dataFieldHandler.GetValue(modelDataField, out type);

            return type;
        }
        #endregion

        /// <summary>
        /// Always returns a new model DataField. internalId is filled only when the object is a
        /// DataFieldPart with a mapped ShapeViewItem, and the reference only when the
        /// "dataFieldReference" key is also present.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            var dataField = new global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField();

            if (persistableObject is DataFieldPart dataFieldPart)
            {
                var viewItem = GetMappedViewItem<ShapeViewItem>();
                if (viewItem != null)
                {
                    dataField.internalId = MappedViewItem.InternalId;

                    ShapeItemString tempValue = null;
                    if (viewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("dataFieldReference", out tempValue))
                    {
                        dataField.dataFieldReference = tempValue.Value;
                    }
                }
            }

            return dataField;
        }
    }
}
