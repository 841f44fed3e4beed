/*
 * Maps a date-time smart field to a ValueTypePart whose value type is the .NET type for the
 * configured dateTime kind, and maps such a part back. Deploy needs no reference lookup or view
 * data, while Load recovers the date by parsing the part's text.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class DateTimeHandler : HandlerBase
    {
        #region Constructors

        public DateTimeHandler() : base()
        {
        }

        public DateTimeHandler(ComponentController controller)
            : base(controller)
        {
        }

        public DateTimeHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }
        #endregion

        #region IModelDeployable Implementation

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            // A non-DateTimeField object becomes null through the as cast and is rejected by the
            // overload's null check.
            return (T)Deploy(Controller, modelObject as DateTimeField);
        }

        #endregion

        #region Extended Methods

        public object Deploy(ComponentController controller, DateTimeField modelItem)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            else if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }

            // The controller argument is only checked for null; the part is built from the date
            // alone.
            var valueTypePart = new ValueTypePart(modelItem.dateTime)
            {
                ValueType = ConfiguredSmartFieldTypesConverter.ToDotNetType(ConfiguredSmartFieldTypes.dateTime)
            };

            return valueTypePart;
        }

        #endregion

        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            // Any other part type yields null instead of an exception, which lets callers such as
            // the expression loader fall back to another conversion.
            var valueTypePart = (persistableObject as ValueTypePart);
            if (valueTypePart != null)
            {
                var dateTimeField = new global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DateTimeField();

                if (MappedViewItem != null)
                {
                    dateTimeField.internalId = MappedViewItem.InternalId;
                }

                DateTime result;
                // Parsing uses the current culture. When the text does not parse, the returned
                // field keeps its default date and no title, so bad text never causes a rejection
                // here.
                if (DateTime.TryParse(valueTypePart.Text, out result))
                {
                    dateTimeField.dateTime = result;
                    dateTimeField.title = valueTypePart.Text;
                }

                return dateTimeField;
            }

            return null;
        }
    }
}
